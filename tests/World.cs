using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Host;
using PENet;
using Protocol;
using Protocol.Body;
using Server;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[CollectionDefinition("World")]
public class WorldCollection : ICollectionFixture<World>
{
}

/// <summary>
/// The one world of the tests: the client built from the start's scenes, connected to the server
/// stand-in in this process. The server starts late, so the client's connect retry is exercised.
/// </summary>
public class World : IDisposable
{
    public readonly GameServer Server;
    public readonly int Port = FreePort(SocketType.Dgram, ProtocolType.Udp);
    public readonly int HttpPort = FreePort(SocketType.Stream, ProtocolType.Tcp);
    public readonly ConcurrentQueue<string> Logs = new ConcurrentQueue<string>();
    public string TextBeforeServer;
    static int accounts;

    public World()
    {
        Application.logMessageReceived += (condition, stackTrace, type) => Logs.Enqueue(condition);
        PlayerPrefs.FilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
        Scenes.Register(new Settings { ServerPort = Port, HttpPort = HttpPort });
        SceneManager.LoadScene("MainScene");
        Player.RunUntil(() => Logged("Connect Server Failed,Retry..."), 10);
        TextBeforeServer = Text("MainUI/text");
        Server = new GameServer(Port, HttpPort) { ConfirmSeconds = 3, FightSpawnDelay = 0.3f };
        Server.Start();
        // The client asks its state a second after connecting, with its first ping: after that a login is left alone.
        Player.RunUntil(() => Logged("ping:"), 15);
    }

    public void Dispose()
    {
        Server.Stop();
    }

    static int FreePort(SocketType socketType, ProtocolType protocol)
    {
        using var socket = new Socket(AddressFamily.InterNetwork, socketType, protocol);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
    }

    /// <summary>Runs one device line on a path under GameRoot/Canvas.</summary>
    public void Do(string line, string path = "", string rest = "")
    {
        string output = Device.Execute($"{line} GameRoot/Canvas/{path} {rest}".Trim());
        Assert.DoesNotContain("no object", output ?? "");
        Assert.DoesNotContain("not shown", output ?? "");
        Player.Frame();
    }

    public GameObject Find(string path)
    {
        return Player.Find("GameRoot/Canvas/" + path);
    }

    public string Text(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    public bool Shown(string path)
    {
        return Find(path).activeInHierarchy;
    }

    public void Wait(Func<bool> condition, float seconds = 5)
    {
        Assert.True(Player.RunUntil(condition, seconds));
        Player.Frame();
    }

    public bool Logged(string text)
    {
        return Logs.Any(l => l.Contains(text));
    }

    /// <summary>Registers a new account through RegUI and returns its name; the client is on LoginUI.</summary>
    public string Register()
    {
        ToLogin();
        string name = $"user{++accounts}_{Port}";
        Do("click", "LoginUI/RegBtn");
        Do("type", "RegUI/username", name);
        Do("type", "RegUI/password", "pw");
        Do("click", "RegUI/btn");
        Wait(() => Text("PopupMessage/messageText") == "注册成功");
        Do("click", "RegUI/btn2");
        return name;
    }

    public void Login(string name, string password = "pw")
    {
        Do("type", "LoginUI/username", name);
        Do("type", "LoginUI/password", password);
        Do("click", "LoginUI/btn");
    }

    /// <summary>A new account with a role, in the lobby.</summary>
    public string NewPlayer(int roleId = 1)
    {
        string name = Register();
        Login(name);
        Wait(() => Shown("CreateRoleUI"));
        Do("click", $"CreateRoleUI/btn_role{roleId}");
        Do("type", "CreateRoleUI/panel/inputField_roleName", "role_" + name);
        Do("click", "CreateRoleUI/panel/btn_create");
        Wait(() => Shown("LobbyUI") && Text("LobbyUI/text_name") == "role_" + name);
        return name;
    }

    /// <summary>Back to LoginUI from wherever the last test left the client.</summary>
    public void ToLogin()
    {
        Wait(() => Text("MainUI/text") == "Click Continue." || !Shown("MainUI"), 15);
        if (Shown("MainUI"))
        {
            Do("click", "MainUI/clickGo");
        }
        if (Shown("LobbyUI"))
        {
            Do("click", "LobbyUI/btn_logout");
        }
        else if (!Shown("LoginUI"))
        {
            MonoSingleton<UIMgr>.Instance.SwitchUI<LoginUI>();
        }
        Wait(() => Shown("LoginUI"));
    }
}

/// <summary>The second player: a plain PENet client sending Protocol messages.</summary>
public class Peer : KCPSession<Msg>
{
    public readonly BlockingCollection<Msg> Received = new BlockingCollection<Msg>();

    protected override void OnConnected()
    {
    }

    protected override void OnDisConnected()
    {
    }

    protected override void OnReciveMsg(Msg msg)
    {
        Received.Add(msg);
    }

    protected override void OnUpdate(DateTime now)
    {
    }

    public static KCPNet<Peer, Msg> Connect(World world)
    {
        var net = new KCPNet<Peer, Msg>();
        net.StartAsClient("127.0.0.1", world.Port);
        Assert.True(net.ConnectServer(100, 5000).Result);
        return net;
    }

    /// <summary>Registers, logs in and creates a role for this peer; returns its uid.</summary>
    public long Account(string name, int roleId = 2)
    {
        Ask(new Msg { cmd = CMD.ReqReg, reqReg = new ReqReg { Username = name, Password = "pw" } }, CMD.RspReg);
        Msg login = Ask(new Msg { cmd = CMD.ReqLogin, reqLogin = new ReqLogin { username = name, password = "pw" } }, CMD.RspLogin);
        long uid = login.rspLogin.uid;
        var role = new ReqCreateRole { uid = uid, roleId = roleId, roleName = "role_" + name, head = "" };
        Ask(new Msg { cmd = CMD.ReqCreateRole, reqCreateRole = role }, CMD.RspCreateRole);
        return uid;
    }

    /// <summary>Sends a message and waits (running the client's frames) for a reply of that command.</summary>
    public Msg Ask(Msg msg, CMD reply)
    {
        SendMsg(msg);
        return Expect(reply);
    }

    public Msg Expect(CMD cmd, float seconds = 5)
    {
        Msg found = null;
        Player.RunUntil(() =>
        {
            while (found == null && Received.TryTake(out Msg msg))
            {
                found = msg.cmd == cmd ? msg : null;
            }
            return found != null;
        }, seconds);
        Assert.NotNull(found);
        return found;
    }
}
