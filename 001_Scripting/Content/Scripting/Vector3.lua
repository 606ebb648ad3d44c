-- Vector3: a table with the numbers x, y and z. The runtime makes one with Vector3:New ( x, y, z )
-- and reads x, y and z back from any table a script hands it. Angles are in degrees.
Vector3 = Class:new ()
Vector3.__index = Vector3

-- Vector3:New () is (0, 0, 0), and Vector3:New ( n ) is (n, n, n).
function Vector3:New ( x, y, z )
    if y == nil and z == nil then
        y, z = x, x
    end
    return setmetatable ( { x = x or 0, y = y or 0, z = z or 0 }, Vector3 )
end

function Vector3.__add ( a, b )
    return Vector3:New ( a.x + b.x, a.y + b.y, a.z + b.z )
end

function Vector3.__sub ( a, b )
    return Vector3:New ( a.x - b.x, a.y - b.y, a.z - b.z )
end

-- A vector times a number scales it; two vectors multiply each component by its match.
function Vector3.__mul ( a, b )
    if type ( a ) == "number" then
        return Vector3:New ( a * b.x, a * b.y, a * b.z )
    elseif type ( b ) == "number" then
        return Vector3:New ( a.x * b, a.y * b, a.z * b )
    end
    return Vector3:New ( a.x * b.x, a.y * b.y, a.z * b.z )
end

function Vector3.__div ( a, b )
    if type ( b ) == "number" then
        return Vector3:New ( a.x / b, a.y / b, a.z / b )
    end
    return Vector3:New ( a.x / b.x, a.y / b.y, a.z / b.z )
end

function Vector3.__unm ( a )
    return Vector3:New ( -a.x, -a.y, -a.z )
end

function Vector3.__eq ( a, b )
    return a.x == b.x and a.y == b.y and a.z == b.z
end

function Vector3.__tostring ( a )
    return string.format ( "(%g, %g, %g)", a.x, a.y, a.z )
end

function Vector3:Length ()
    return math.sqrt ( self:LengthSquared () )
end

function Vector3:LengthSquared ()
    return self.x * self.x + self.y * self.y + self.z * self.z
end

-- Makes the vector one unit long, in place, and returns it; a zero vector stays zero.
function Vector3:Normalize ()
    local length = self:Length ()
    if length > 0 then
        self.x, self.y, self.z = self.x / length, self.y / length, self.z / length
    end
    return self
end

-- A new vector one unit long in the same direction.
function Vector3:Normalized ()
    return Vector3:New ( self.x, self.y, self.z ):Normalize ()
end

function Vector3.Dot ( a, b )
    return a.x * b.x + a.y * b.y + a.z * b.z
end

function Vector3.Cross ( a, b )
    return Vector3:New ( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x )
end

function Vector3.Distance ( a, b )
    return ( a - b ):Length ()
end

-- The angle between the two directions, in degrees; 0 when either is zero.
function Vector3.AngleBetween ( a, b )
    local lengths = a:Length () * b:Length ()
    if lengths == 0 then
        return 0
    end
    return math.deg ( math.acos ( math.clamp ( -1, 1, Vector3.Dot ( a, b ) / lengths ) ) )
end

-- The point t of the way from a to b along the straight line.
function Vector3.Lerp ( a, b, t )
    return a + ( b - a ) * t
end

-- The direction t of the way from a to b along the arc between them, its length going from a's
-- to b's.
function Vector3.Slerp ( a, b, t )
    local angle = math.rad ( Vector3.AngleBetween ( a, b ) )
    if angle < 1e-6 then
        return Vector3.Lerp ( a, b, t )
    end
    local direction = a:Normalized () * ( math.sin ( ( 1 - t ) * angle ) / math.sin ( angle ) ) + b:Normalized () * ( math.sin ( t * angle ) / math.sin ( angle ) )
    return direction * math.lerp ( a:Length (), b:Length (), t )
end

-- The vector turned by the quaternion q.
function Vector3.Transform ( v, q )
    local u = Vector3:New ( q.x, q.y, q.z )
    local t = Vector3.Cross ( u, v ) * 2
    return v + t * q.w + Vector3.Cross ( u, t )
end
