-- The sample game's visual script (MakeSampleGame/SampleVisualScript.cs) written as a text script: both
-- print the same lines and move their object the same way.
asset.speed = 0.5

function asset:Awake ()
    print ( "Visual awake on " .. self.gameObject:GetName () )
    self.steps = 0
end

function asset:Update ()
    self.steps = self.steps + 1
    self.gameObject.transform:Move ( Vector3.Cross ( Vector3:New ( 0, 1, 0 ), Vector3:New ( 0, 0, 1 ) ) * self.speed )
    if self.steps == 3 then
        for i = 1, 2 do
            print ( "Visual loop " .. i )
        end
        print ( self.gameObject.transform:GetPosition () )
    end
end
