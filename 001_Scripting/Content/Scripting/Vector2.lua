-- Vector2: a table with the numbers x and y.
Vector2 = Class:new ()
Vector2.__index = Vector2

-- Vector2:New () is (0, 0), and Vector2:New ( n ) is (n, n).
function Vector2:New ( x, y )
    if y == nil then
        y = x
    end
    return setmetatable ( { x = x or 0, y = y or 0 }, Vector2 )
end

function Vector2.__add ( a, b )
    return Vector2:New ( a.x + b.x, a.y + b.y )
end

function Vector2.__sub ( a, b )
    return Vector2:New ( a.x - b.x, a.y - b.y )
end

-- A vector times a number scales it; two vectors multiply each component by its match.
function Vector2.__mul ( a, b )
    if type ( a ) == "number" then
        return Vector2:New ( a * b.x, a * b.y )
    elseif type ( b ) == "number" then
        return Vector2:New ( a.x * b, a.y * b )
    end
    return Vector2:New ( a.x * b.x, a.y * b.y )
end

function Vector2.__div ( a, b )
    if type ( b ) == "number" then
        return Vector2:New ( a.x / b, a.y / b )
    end
    return Vector2:New ( a.x / b.x, a.y / b.y )
end

function Vector2.__unm ( a )
    return Vector2:New ( -a.x, -a.y )
end

function Vector2.__eq ( a, b )
    return a.x == b.x and a.y == b.y
end

function Vector2.__tostring ( a )
    return string.format ( "(%g, %g)", a.x, a.y )
end

function Vector2:Length ()
    return math.sqrt ( self:LengthSquared () )
end

function Vector2:LengthSquared ()
    return self.x * self.x + self.y * self.y
end

-- Makes the vector one unit long, in place, and returns it; a zero vector stays zero.
function Vector2:Normalize ()
    local length = self:Length ()
    if length > 0 then
        self.x, self.y = self.x / length, self.y / length
    end
    return self
end

function Vector2:Normalized ()
    return Vector2:New ( self.x, self.y ):Normalize ()
end

function Vector2.Dot ( a, b )
    return a.x * b.x + a.y * b.y
end

function Vector2.Distance ( a, b )
    return ( a - b ):Length ()
end

function Vector2.Lerp ( a, b, t )
    return a + ( b - a ) * t
end
