/*
 * Checks the client's networking against the shared World: the first connection through its retry,
 * the chat key for a pair of users, ping lines logged in cyan, and a reconnect after the server
 * stops and starts again. Count counts log lines matching a regex.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("World")]
public class NetworkTests
{
    const string Ping = @"^<color=cyan>.*ping:\d";
    readonly World world;

    public NetworkTests(World world)
    {
        this.world = world;
    }

    [Fact]
    public void ConnectsThroughTheRetryAndOffersToContinue()
    {
        Assert.Equal("Wait to connect to the server...", world.TextBeforeServer);
        Assert.True(world.Logged("Connect Server Failed,Retry..."));
        world.Wait(() => world.Text("MainUI/text") == "Click Continue.", 10);
    }

    [Fact]
    public void ChatKeyIsOneForBothOrdersOfAPair()
    {
        ChatSys chatSys = MonoSingleton<ChatSys>.Instance;
        Assert.Equal(chatSys.CreateChatKey(7, 3), chatSys.CreateChatKey(3, 7));
        // The key is the pair ordered smaller first.
        Assert.Equal(System.Tuple.Create(3L, 7L), chatSys.CreateChatKey(7, 3));
    }

    [Fact]
    public void PingIsAnsweredAndLoggedInCyan()
    {
        world.ToLogin();
        int pings = Count(Ping);
        world.Wait(() => Count(Ping) > pings, 6);
    }

    [Fact]
    public void ReconnectsAfterLostPingsOnceTheServerIsBack()
    {
        world.ToLogin();
        int connects = Count("Connect Server Success."), drops = Count("<color=red>.*超时次数：4 ");
        // The wait runs until a drop with timeout count 4 is logged.
        world.Server.Stop();
        try
        {
            world.Wait(() => Count("<color=red>.*超时次数：4 ") > drops, 20);
        }
        finally
        {
            // Restarted even if the wait fails, so later tests in the collection find the server
            // up.
            world.Server.Start();
        }
        world.Wait(() => Count("Connect Server Success.") > connects, 10);
        int pings = Count(Ping);
        // Pings must go on over the new connection.
        world.Wait(() => Count(Ping) > pings, 6);
    }

    int Count(string pattern)
    {
        return world.Logs.Count(l => Regex.IsMatch(l, pattern));
    }
}
