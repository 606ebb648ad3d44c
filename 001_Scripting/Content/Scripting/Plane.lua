-- Plane: the points p where Vector3.Dot ( normal, p ) + distance is 0.
Plane = Class:new ()
Plane.__index = Plane

function Plane:New ( normal, distance )
    return setmetatable ( { normal = normal, distance = distance or 0 }, Plane )
end

-- How far point lies from the plane, along normal (negative behind it), for a unit normal.
function Plane:DotCoordinate ( point )
    return Vector3.Dot ( self.normal, point ) + self.distance
end
