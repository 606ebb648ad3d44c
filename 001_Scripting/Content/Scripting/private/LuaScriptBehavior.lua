-- A text script runs once at load with the global asset set to its Lua asset table, on which it defines asset:Awake (),
-- asset:Start (), asset:Update () and field defaults; each behaviour is an instance of it, with self.gameObject and self.original.
LuaScriptBehavior = {}

function LuaScriptBehavior.new ( original, gameObject, script )
    return Class.new ( script, { original = original, gameObject = gameObject } )
end
