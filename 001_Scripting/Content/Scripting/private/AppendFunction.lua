-- AppendFunction ( table, name, func ) makes table [ name ] call the function it held before, then
-- func, with the same arguments, and return func's results. When it held none, it is func alone.
function AppendFunction ( table, name, func )
    local previous = table [ name ]
    if previous == nil then
        table [ name ] = func
    else
        table [ name ] = function ( ... )
            previous ( ... )
            return func ( ... )
        end
    end
end
