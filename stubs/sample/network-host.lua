-- Networking sample, hosting side: give this script to the sample game's maker for one game and
-- network-join.lua for another, start the host first, then the joining game on the same machine.
-- The host listens on TX.Network.DefaultPort, answers the joining player's table with its own, and
-- disconnects the player a few seconds later with a reason.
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

Behavior.sent = { name = "host", count = 3, ratio = 2.5, ok = true, list = { 10, 20, { deep = "x" } }, sub = { off = false } }

-- The scene's Behaviors object makes a "Net" object holding a NetworkSync component and this same
-- script, so that messages for the sync id reach the script's functions.
function Behavior:Awake ()
    if self.gameObject:GetName () ~= "Net" then
        local net = TX.CreateGameObject ( "Net" )
        net:CreateComponent ( "NetworkSync" )
        net:CreateScriptedBehavior ( Behavior )
        return
    end

    self.sync = self.gameObject.networkSync
    self.sync:Setup ( 1 )
    self.frames = 0

    TX.NetworkRegisterMessageHandler ( Behavior.FromPlayer, networkMessageSide.server )
    TX.NetworkServerOnPlayerJoined ( function ( player )
        print ( "Host: player " .. player.id .. " joined from " .. player.address )
    end )
    TX.NetworkServerOnPlayerLatencyUpdated ( function ( playerId, latency )
        print ( "Host: player " .. playerId .. " latency " .. latency )
    end )
    TX.NetworkServerOnPlayerLeft ( function ( playerId, reason )
        print ( "Host: player " .. playerId .. " left: " .. reason )
    end )
    TX.NetworkServerStart ( TX.Network.DefaultPort )
    print ( "Host: listening on port " .. TX.Network.DefaultPort )
end

function Behavior:FromPlayer ( values, playerId )
    print ( "Host: player " .. playerId .. " sent " .. Dump ( values ) )
    self.sync:SendMessageToPlayers ( "FromHost", Behavior.sent, { playerId } )
    print ( "Host: sent " .. Dump ( Behavior.sent ) )
    self.player = playerId
    self.disconnectAt = self.frames + 180
end

function Behavior:Update ()
    if self.sync == nil then return end
    self.frames = self.frames + 1
    if self.frames == self.disconnectAt then
        TX.NetworkServerDisconnectPlayer ( self.player, "the host says goodbye" )
    end
end
