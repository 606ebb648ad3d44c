-- swizzle ( class, count ) lets an object of class be read through any run of two to count of the
-- component names listed in class.Components: with TX.Color's r, g, b, a, color.bgr is
-- TX.Color:New ( color.b, color.g, color.r ). Single names stay plain fields.
function swizzle ( class, count )
    local indices = {}
    for i = 1, count do
        indices [ class.Components [ i ] ] = i
    end
    KeepOnTop ( class, function ( object, key )
        if type ( key ) ~= "string" or #key < 2 or #key > count then
            return nil
        end
        local values = {}
        for i = 1, #key do
            local index = indices [ key:sub ( i, i ) ]
            if index == nil then
                return nil
            end
            values [ i ] = rawget ( object, class.Components [ index ] )
        end
        return class:New ( table.unpack ( values ) )
    end )
end
