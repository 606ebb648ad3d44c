-- A text script runs once at load with the global asset set to its own Lua asset table, where it puts its
-- functions (function asset:Awake (), asset:Start (), asset:Update ()) and the defaults of its fields.
-- Each scripted behaviour running it is an instance of that table: self reaches those functions and
-- defaults, the script properties the scene sets, self.gameObject and self.original (its C# component).
LuaScriptBehavior = {}

function LuaScriptBehavior.new ( original, gameObject, script )
    return Class.new ( script, { original = original, gameObject = gameObject } )
end
