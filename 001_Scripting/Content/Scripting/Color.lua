-- TX.Color: a table with the numbers r, g, b and a, each from 0 to 1. SetupAPI swizzles it after
-- this file, so color.rgb and the like give new colors.
TX.Color = Class:new ()
TX.Color.Components = { "r", "g", "b", "a" }

-- A missing component is 0, and a missing alpha 1 (opaque).
function TX.Color:New ( r, g, b, a )
    return Class.new ( TX.Color, { r = r or 0, g = g or 0, b = b or 0, a = a or 1 } )
end

function TX.Color.__add ( a, b )
    return TX.Color:New ( a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a )
end

function TX.Color.__sub ( a, b )
    return TX.Color:New ( a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a )
end

-- A color times a number scales every component; two colors multiply each by its match.
function TX.Color.__mul ( a, b )
    if type ( a ) == "number" then
        a, b = b, a
    end
    if type ( b ) == "number" then
        return TX.Color:New ( a.r * b, a.g * b, a.b * b, a.a * b )
    end
    return TX.Color:New ( a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a )
end

function TX.Color.__eq ( a, b )
    return a.r == b.r and a.g == b.g and a.b == b.b and a.a == b.a
end

function TX.Color.__tostring ( a )
    return string.format ( "(%g, %g, %g, %g)", a.r, a.g, a.b, a.a )
end

function TX.Color.Lerp ( a, b, t )
    return a + ( b - a ) * t
end
