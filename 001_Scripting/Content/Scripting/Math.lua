-- Additions to Lua's math library, with their arguments in the order visual scripts write them.

-- value held between min and max.
function math.clamp ( min, max, value )
    return math.max ( min, math.min ( max, value ) )
end

-- A random number from min (included) to max (excluded), not rounded.
function math.randomf ( min, max )
    return min + math.random () * ( max - min )
end

-- The number t of the way from a to b: a for 0, b for 1.
function math.lerp ( a, b, t )
    return a + ( b - a ) * t
end

-- value rounded to the nearest whole number, halves upwards.
function math.round ( value )
    return math.floor ( value + 0.5 )
end
