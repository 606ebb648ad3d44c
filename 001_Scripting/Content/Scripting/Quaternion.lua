-- Quaternion: a table with the numbers x, y, z and w, an orientation or a turn. The runtime makes
-- one with Quaternion:New ( x, y, z, w ) and reads x, y, z and w back. Angles are in degrees.
Quaternion = Class:new ()
Quaternion.__index = Quaternion

-- Quaternion:New () is the identity, no turn at all.
function Quaternion:New ( x, y, z, w )
    if x == nil then
        x, y, z, w = 0, 0, 0, 1
    end
    return setmetatable ( { x = x, y = y, z = z, w = w }, Quaternion )
end

-- A turn of angle degrees around axis.
function Quaternion:FromAxisAngle ( axis, angle )
    local n = axis:Normalized ()
    local half = math.rad ( angle ) / 2
    local s = math.sin ( half )
    return Quaternion:New ( n.x * s, n.y * s, n.z * s, math.cos ( half ) )
end

-- The orientation of the Euler angles x (pitch), y (yaw) and z (roll), in degrees, as the
-- runtime's SetEulerAngles builds it.
function Quaternion:FromEulerAngles ( angles )
    local halfPitch, halfYaw, halfRoll = math.rad ( angles.x ) / 2, math.rad ( angles.y ) / 2, math.rad ( angles.z ) / 2
    local sp, cp = math.sin ( halfPitch ), math.cos ( halfPitch )
    local sy, cy = math.sin ( halfYaw ), math.cos ( halfYaw )
    local sr, cr = math.sin ( halfRoll ), math.cos ( halfRoll )
    return Quaternion:New (
        cy * sp * cr + sy * cp * sr,
        sy * cp * cr - cy * sp * sr,
        cy * cp * sr - sy * sp * cr,
        cy * cp * cr + sy * sp * sr )
end

-- a * b is the turn b then a, as the runtime combines them; a * vector turns the vector.
function Quaternion.__mul ( a, b )
    if b.w == nil then
        return Vector3.Transform ( b, a )
    end
    return Quaternion:New (
        a.x * b.w + b.x * a.w + a.y * b.z - a.z * b.y,
        a.y * b.w + b.y * a.w + a.z * b.x - a.x * b.z,
        a.z * b.w + b.z * a.w + a.x * b.y - a.y * b.x,
        a.w * b.w - ( a.x * b.x + a.y * b.y + a.z * b.z ) )
end

function Quaternion.__eq ( a, b )
    return a.x == b.x and a.y == b.y and a.z == b.z and a.w == b.w
end

function Quaternion.__tostring ( a )
    return string.format ( "(%g, %g, %g, %g)", a.x, a.y, a.z, a.w )
end

function Quaternion.Dot ( a, b )
    return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w
end

function Quaternion:Length ()
    return math.sqrt ( Quaternion.Dot ( self, self ) )
end

-- Makes the quaternion one unit long, in place, and returns it.
function Quaternion:Normalize ()
    local length = self:Length ()
    if length > 0 then
        self.x, self.y, self.z, self.w = self.x / length, self.y / length, self.z / length, self.w / length
    end
    return self
end

function Quaternion:Normalized ()
    return Quaternion:New ( self.x, self.y, self.z, self.w ):Normalize ()
end

-- The opposite turn.
function Quaternion:Inverted ()
    local lengthSquared = Quaternion.Dot ( self, self )
    return Quaternion:New ( -self.x / lengthSquared, -self.y / lengthSquared, -self.z / lengthSquared, self.w / lengthSquared )
end

-- The orientation t of the way from a to b, along the shorter arc.
function Quaternion.Slerp ( a, b, t )
    local cosine = Quaternion.Dot ( a, b )
    local sign = 1
    if cosine < 0 then
        cosine, sign = -cosine, -1
    end
    local fromA, fromB
    if cosine > 0.999999 then
        fromA, fromB = 1 - t, t * sign
    else
        local angle = math.acos ( cosine )
        fromA = math.sin ( ( 1 - t ) * angle ) / math.sin ( angle )
        fromB = sign * math.sin ( t * angle ) / math.sin ( angle )
    end
    return Quaternion:New ( fromA * a.x + fromB * b.x, fromA * a.y + fromB * b.y, fromA * a.z + fromB * b.z, fromA * a.w + fromB * b.w )
end
