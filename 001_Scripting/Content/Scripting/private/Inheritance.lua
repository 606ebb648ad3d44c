-- Class is the root of the API's classes. Class:new () makes a class, and SomeClass:new ( object )
-- makes object (or a new table) an instance of SomeClass: a key the object lacks is looked up in
-- SomeClass, then in the class SomeClass was made from, and so on up to Class.
Class = {}

function Class:new ( object )
    object = object or {}
    if rawget ( self, "__index" ) == nil then
        self.__index = self
    end
    return setmetatable ( object, self )
end

-- True when object is class, or was made from class or from a class made from it.
function TXLuaObject_isKindOf ( object, class )
    while object ~= nil do
        if object == class then
            return true
        end
        object = getmetatable ( object )
    end
    return false
end

-- The class that object was made from; nil for Class itself.
function TXLuaObject_GetParentClass ( object )
    return getmetatable ( object )
end

Class.isKindOf = TXLuaObject_isKindOf
Class.GetParentClass = TXLuaObject_GetParentClass
