-- Networking sample, joining side (see network-host.lua): connects to the host on this machine,
-- sends it a table and prints the table the host sends back, the latency and the disconnect reason.
local Behavior = asset

local function Dump ( value )
    if type ( value ) ~= "table" then return tostring ( value ) end
    local keys = {}
    for key in pairs ( value ) do keys [ #keys + 1 ] = key end
    table.sort ( keys, function ( a, b ) return tostring ( a ) < tostring ( b ) end )
    local parts = {}
    for _, key in ipairs ( keys ) do parts [ #parts + 1 ] = tostring ( key ) .. "=" .. Dump ( value [ key ] ) end
    return "{" .. table.concat ( parts, "," ) .. "}"
end

Behavior.sent = { name = "player", count = -4, ratio = 0.125, yes = true, nested = { a = { b = { c = "deep" } }, 1, 2 } }

-- As on the host: a "Net" object holds the NetworkSync component, with the same id, and this script.
function Behavior:Awake ()
    if self.gameObject:GetName () ~= "Net" then
        local net = TX.CreateGameObject ( "Net" )
        net:CreateComponent ( "NetworkSync" )
        net:CreateScriptedBehavior ( Behavior )
        return
    end

    self.sync = self.gameObject.networkSync
    self.sync:Setup ( 1 )

    TX.NetworkRegisterMessageHandler ( Behavior.FromHost, networkMessageSide.players )
    TX.NetworkOnLatencyUpdated ( function ( latency ) print ( "Player: latency " .. latency ) end )
    TX.NetworkOnDisconnected ( function ( reason ) print ( "Player: disconnected: " .. reason ) end )
    TX.NetworkConnect ( "localhost", TX.Network.DefaultPort, function ()
        print ( "Player: connected" )
        self.sync:SendMessageToServer ( "FromPlayer", Behavior.sent )
        print ( "Player: sent " .. Dump ( Behavior.sent ) )
    end )
end

function Behavior:FromHost ( values )
    print ( "Player: the host sent " .. Dump ( values ) )
end
