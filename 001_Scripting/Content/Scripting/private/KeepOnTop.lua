-- KeepOnTop ( class, getter ) puts getter on top of the lookups that an object of class makes for a
-- key it lacks: getter ( object, key ) is asked first, and only when it returns nil does the
-- lookup go on as before, through the class and its parents.
function KeepOnTop ( class, getter )
    local previous = rawget ( class, "__index" ) or class
    class.__index = function ( object, key )
        local value = getter ( object, key )
        if value ~= nil then
            return value
        end
        if type ( previous ) == "function" then
            return previous ( object, key )
        end
        return previous [ key ]
    end
end
