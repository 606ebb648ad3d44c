-- pairs_recursive ( t ) goes, like pairs, through the keys and values of t, and through those of each
-- table found among its values, and so on; a table met again is not gone through twice.
function pairs_recursive ( t )
    local visited = {}
    local function walk ( t )
        visited [ t ] = true
        for key, value in pairs ( t ) do
            coroutine.yield ( key, value )
            if type ( value ) == "table" and not visited [ value ] then
                walk ( value )
            end
        end
    end
    return coroutine.wrap ( function () walk ( t ) end )
end
