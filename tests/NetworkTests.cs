using UnityEngine;
using Xunit;

[Collection("World")]
public class NetworkTests
{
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
        Assert.Equal(System.Tuple.Create(3L, 7L), chatSys.CreateChatKey(7, 3));
    }
}
