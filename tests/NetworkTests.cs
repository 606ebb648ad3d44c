/*
 * Each test writes a sample game whose script is "PORT = n", the prelude and a test body, runs it,
 * and compares the lines logged into the Lua global out. Only the copy on the "Net" object reaches
 * NetAwake and NetUpdate, since the Behaviors copy never sets self.sync. There the body starts a
 * server and joins it over loopback within the same process. The optional check sees the host
 * after the run, and onDraw can reach the runtime's Lidgren server and client between frames.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lidgren.Network;
using Xunit;

/// <summary>
/// Networking from scripts: the game hosts a server and joins it with its own client over loopback,
/// so both ends of each message go through the runtime's code.
/// </summary>
public class NetworkTests
{
    // The Behaviors object makes a "Net" object holding a NetworkSync (id 7) and this same script,
    // whose NetAwake/NetUpdate the test defines; log() fills the global read back.
    const string Prelude = @"
local B = asset
function log(s) out = (out or '') .. s .. '\n' end
function B.same(a, b)
    if type(a) ~= 'table' or type(b) ~= 'table' then return a == b end
    for k, v in pairs(a) do if not B.same(v, b[k]) then return false end end
    for k in pairs(b) do if a[k] == nil then return false end end
    return true
end
function B:Awake()
    if self.gameObject:GetName() ~= 'Net' then
        local net = TX.CreateGameObject('Net')
        net:CreateComponent('NetworkSync')
        net:CreateScriptedBehavior(B)
        return
    end
    self.sync = self.gameObject.networkSync
    self.sync:Setup(7)
    self.frames = 0
    self:NetAwake()
end
function B:Update()
    if not self.sync then return end
    self.frames = self.frames + 1
    if self.NetUpdate then self:NetUpdate() end
end
";

    /// <summary>
    /// The last port RunNet picked. It is static so a check callback can bind it again once the
    /// game has shut down.
    /// </summary>
    static int port;

    static string RunNet(string body, Action<GameHost> check = null, Action<GameHost, int> onDraw = null)
    {
        // Port 0 lets the system pick a free port. The listener is stopped as soon as the number
        // is read, so the game's server can take it.
        var listener = TcpListener.Create(0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string log = null;
        // With port 5000 the script starts "PORT = 5000", and since Prelude opens with a newline,
        // its code starts on the next line. 900 frames is the limit, and most bodies end sooner
        // with TX.Exit.
        GameRunner.Run(GameRunner.WriteGame("PORT = " + port + Prelude + body), 900, host =>
        {
            log = Convert.ToString(host.World.GetScriptApi().Lua["out"]);
            check?.Invoke(host);
        }, onDraw);
        return log;
    }

    [Fact]
    public void ServerAndClientCallbacksJoinMeasureAndDisconnectWithTheReason()
    {
        // Expected order: the join, then the client's connect callback. Each side's latency
        // callback logs only its first report. Once both have come, NetUpdate kicks player 0 once
        // with 'bye', which must reach the server's left callback and the client's disconnected
        // one, and the latter exits.
        string log = RunNet(@"
function B:NetAwake()
    TX.NetworkServerOnPlayerJoined(function(p) log('joined ' .. p.id .. ' ' .. p.address) self.player = p.id end)
    TX.NetworkServerOnPlayerLatencyUpdated(function(id, l) if not self.pl then self.pl = l >= 0 log('player latency ' .. id) end end)
    TX.NetworkOnLatencyUpdated(function(l) if not self.cl then self.cl = l >= 0 log('latency') end end)
    TX.NetworkServerOnPlayerLeft(function(id, reason) log('left ' .. id .. ' ' .. reason) end)
    TX.NetworkOnDisconnected(function(reason) log('disconnected ' .. reason) TX.Exit() end)
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT, function() log('connected') end)
end
function B:NetUpdate()
    if self.pl and self.cl and not self.kicked then self.kicked = true TX.NetworkServerDisconnectPlayer(self.player, 'bye') end
end");
        var lines = log.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // localhost can resolve to more than one address, such as an IPv4 and an IPv6 one, so the
        // joined line may end with any of them.
        Assert.Contains(Dns.GetHostAddresses("localhost"), a => "joined 0 " + a == lines[0]);
        Assert.Equal("connected", lines[1]);
        // The two latency callbacks come in no fixed order, so they are sorted before comparing.
        Assert.Equal(new[] { "latency", "player latency 0" }, lines.Skip(2).Take(2).OrderBy(l => l));
        Assert.Equal(new[] { "left 0 bye", "disconnected bye" }, lines.Skip(4));
    }

    [Fact]
    public void NetworkSyncMessagesReachTheSameIdOnTheOtherSideWithTheSender()
    {
        // The 256-entry table is refused, and pcall reports false before anything is sent. The
        // server handler checks B.sent deeply and returns it to its sender alone. It then sends {
        // all = true } to every player, which ends the game.
        string log = RunNet(@"
B.sent = { s = 'x', n = -4, f = 0.125, yes = true, no = false, t = { 1, 2, { deep = 'd' } } }
function B:NetAwake()
    TX.NetworkRegisterMessageHandler(B.ToServer, networkMessageSide.server)
    TX.NetworkRegisterMessageHandler(B.ToPlayers, networkMessageSide.players)
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT, function()
        local long = {} for i = 1, 256 do long[i] = i end
        log('256 entries ' .. tostring(pcall(self.sync.SendMessageToServer, self.sync, 'ToServer', long)))
        self.sync:SendMessageToServer('ToServer', B.sent)
    end)
end
function B:ToServer(t, sender)
    log('server got ' .. tostring(B.same(t, B.sent)) .. ' from ' .. sender)
    self.sync:SendMessageToPlayers('ToPlayers', t, { sender })
    self.sync:SendMessageToPlayers('ToPlayers', { all = true })
end
function B:ToPlayers(t, sender)
    log('player got ' .. tostring(t.all or B.same(t, B.sent)) .. ' from ' .. sender)
    if t.all then TX.Exit() end
end");
        // Both player-side lines name sender 0, the id the server gave the client.
        Assert.Equal("256 entries false\nserver got true from 0\nplayer got true from 0\nplayer got true from 0\n", log);
    }

    [Fact]
    public void ScriptsDeliveryMethodsAreTheSameNamedOnes()
    {
        // The check looks each enum name up as a dotted path in the Lua state and expects the very
        // same NetDeliveryMethod value.
        RunNet("function B:NetAwake() TX.Exit() end", host =>
        {
            foreach (var method in new[] { NetDeliveryMethod.Unreliable, NetDeliveryMethod.UnreliableSequenced, NetDeliveryMethod.ReliableSequenced })
                Assert.Equal(method, host.World.GetScriptApi().Lua["NetDeliveryMethod." + method]);
        });
    }

    [Fact]
    public void TheGamesShutdownStopsItsServerAndClient()
    {
        // The client connects and the game exits at once, so both ends are still open at shutdown.
        // The check expects both references cleared and the port bindable again.
        RunNet(@"
function B:NetAwake()
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT, function() TX.Exit() end)
end", host =>
        {
            Assert.Null(host.World.Server);
            Assert.Null(host.World.Client);
            // TcpListener.Start throws if the port cannot be bound, which fails the test.
            var listener = TcpListener.Create(port);
            listener.Start();
            listener.Stop();
        });
    }

    [Fact]
    public void TablesOfEveryKindRoundTripAndOtherValuesAreRefused()
    {
        // The cases cover an empty table, integer, fractional and string keys, huge and negative
        // numbers, and nesting. The table holding a function is refused at once, so its line comes
        // first. A send with no table arrives as an empty one and ends the game.
        string log = RunNet(@"
B.cases = { {}, { [1] = 'a', [2.5] = 'b', k = { {} }, big = 1e300, neg = -0.5 }, { 'x', { 'y', { z = true } } } }
function B:NetAwake()
    TX.NetworkRegisterMessageHandler(B.Echo, networkMessageSide.server)
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT, function()
        for i, t in ipairs(B.cases) do self.sync:SendMessageToServer('Echo', { i = i, t = t }) end
        self.sync:SendMessageToServer('Echo')
        log('function ' .. tostring(pcall(self.sync.SendMessageToServer, self.sync, 'Echo', { f = print })))
    end)
end
function B:Echo(m)
    if m.i then log(m.i .. ' ' .. tostring(B.same(m.t, B.cases[m.i]))) else log('no args ' .. tostring(next(m) == nil)) TX.Exit() end
end");
        // Numbers travel as doubles: the index comes back as a float
        Assert.Equal("function false\n1.0 true\n2.0 true\n3.0 true\nno args true\n", log);
    }

    [Fact]
    public void MessagesWithAnUnknownValueTypeOrCutShortAreDroppedOnBothSides()
    {
        // Each bad message is sent both ways once the client is connected; then a good one goes up and comes back.
        string log = RunNet(@"
function B:NetAwake()
    TX.NetworkRegisterMessageHandler(B.Up, networkMessageSide.server)
    TX.NetworkRegisterMessageHandler(B.Down, networkMessageSide.players)
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT)
end
function B:NetUpdate()
    if bad and not self.sent then self.sent = true self.sync:SendMessageToServer('Up', { n = 1 }) end
end
function B:Up(m) log('up ' .. m.n) self.sync:SendMessageToPlayers('Down', { n = 2 }) end
function B:Down(m) log('down ' .. m.n) TX.Exit() end", onDraw: (host, frame) =>
        {
            var world = host.World;
            // Runs only once: after the client connects and before bad is set.
            if (world.GetScriptApi().Lua["bad"] != null || world.Client?.ConnectionStatus != NetConnectionStatus.Connected) return;
            for (int kind = 0; kind < 4; kind++)
            {
                NetOutgoingMessage up = world.Client.CreateMessage(), down = world.Server.CreateMessage();
                foreach (NetOutgoingMessage message in new[] { up, down })
                {
                    if (kind == 0) continue; // empty
                    message.Write((byte)0);
                    if (kind == 1) { message.Write((byte)7); continue; } // the id cut short
                    // Id 7 matches Setup(7) and "Up" names the server-side handler, so only each
                    // case's own flaw keeps the message from reaching B.Up.
                    message.Write(7u);
                    message.Write("Up");
                    message.Write((byte)2);
                    message.Write((byte)0);
                    message.Write("n");
                    message.Write((byte)(kind == 2 ? 9 : 1)); // an unknown value type, or a number and no second entry
                    message.Write(1.0);
                }
                world.Client.SendMessage(up, NetDeliveryMethod.ReliableOrdered, 0);
                world.Server.SendMessage(down, world.Server.Connections, NetDeliveryMethod.ReliableOrdered, 0);
            }
            // Setting bad stops this callback from sending again and lets NetUpdate send the good
            // message, which is queued after every bad one.
            world.GetScriptApi().Lua["bad"] = true;
        });
        Assert.Equal("up 1.0\ndown 2.0\n", log);
    }

    [Fact]
    public void HandlersRunOnlyForTheirSideAndOnlyOnceRegistered()
    {
        // The 'none' handler is never registered, and registering B.any again for another side
        // fails. Names go up once connected and down at frame 60, and the game exits at frame 120.
        string log = RunNet(@"
for _, side in ipairs({ 'players', 'server', 'any', 'none' }) do
    B[side] = function(self, m) log(side .. ' ' .. m.dir) end
end
function B:NetAwake()
    TX.NetworkRegisterMessageHandler(B.players, networkMessageSide.players)
    TX.NetworkRegisterMessageHandler(B.server, networkMessageSide.server)
    TX.NetworkRegisterMessageHandler(B.any, networkMessageSide.any)
    log('again ' .. tostring(pcall(TX.NetworkRegisterMessageHandler, B.any, networkMessageSide.server)))
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT, function()
        for _, name in ipairs({ 'players', 'server', 'any', 'none' }) do self.sync:SendMessageToServer(name, { dir = 'up' }) end
    end)
end
function B:NetUpdate()
    if self.frames == 60 then
        for _, name in ipairs({ 'players', 'server', 'any', 'none' }) do self.sync:SendMessageToPlayers(name, { dir = 'down' }) end
    elseif self.frames == 120 then
        TX.Exit()
    end
end");
        // Up reaches only the server and any handlers; down reaches only players and any.
        Assert.Equal("again false\nserver up\nany up\nplayers down\nany down\n", log);
    }

    [Fact]
    public void PlayerIdsCountUpPerServerAndUnknownIdsAreRefused()
    {
        // Five frames after each join, the client disconnects and reconnects, and before the third
        // connect the server restarts. The first server gives ids 0 and 1, the new one starts
        // again at 0, and id 5, never given out, is refused.
        string log = RunNet(@"
function B:NetAwake()
    TX.NetworkServerOnPlayerJoined(function(p) log('joined ' .. p.id) self.joins = (self.joins or 0) + 1 self.at = self.frames end)
    TX.NetworkServerStart(PORT)
    TX.NetworkConnect('localhost', PORT)
end
function B:NetUpdate()
    if not self.at or self.frames ~= self.at + 5 then return end
    TX.NetworkDisconnect()
    if self.joins == 2 then TX.NetworkServerStop() TX.NetworkServerStart(PORT) end
    if self.joins < 3 then TX.NetworkConnect('localhost', PORT) return end
    log('unknown ' .. tostring(pcall(TX.NetworkServerDisconnectPlayer, 5, 'x')))
    TX.Exit()
end");
        Assert.Equal("joined 0\njoined 1\njoined 0\nunknown false\n", log);
    }
}
