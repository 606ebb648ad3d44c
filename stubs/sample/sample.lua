-- The sample game's behaviour script (written by stubs/MakeSampleGame when no script is given).
-- It runs once at load with the global asset set to this script's asset table: the functions and
-- fields put there are what self reaches in each behaviour that runs the script.
local Behavior = asset

-- A property: its value on a behaviour comes from the scene when the scene sets one, else this
-- default is read.
Behavior.turnSpeed = 45

function Behavior:Awake ()
    print ( "Awake: " .. self.gameObject:GetName () .. " turns the crate by " .. self.turnSpeed .. " degrees a second" )
    self.frames = 0
end

function Behavior:Start ()
    self.crate = TX.FindGameObject ( "Crate" )
    print ( "Start: found " .. self.crate:GetName () .. " at " .. tostring ( self.crate.transform:GetPosition () ) )
end

function Behavior:Update ()
    self.frames = self.frames + 1
    self.crate.transform:RotateEulerAngles ( Vector3:New ( 0, self.turnSpeed / 60, 0 ) )
    if self.frames == 1 or self.frames % 60 == 0 then
        print ( "Update: frame " .. self.frames .. ", crate angles " .. tostring ( self.crate.transform:GetEulerAngles () ) )
    end
end
