/*
 * Duel is the shared setup for the match and battle tests. It opens a KCP Peer, creates two
 * accounts with one-byte avatars through HTTP and protocol messages, and logs the client into the
 * first through LoginUI. It can also carry both players through match, confirm and load into a
 * fight. The peer plays the second account by sending messages that carry peerUid. Offline logs
 * the client's account in on another connection. MatchTests uses Duel to check the lobby's match
 * and confirm panels, the loading screen, and how Restart brings back each room state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using Protocol;
using Protocol.Body;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Duel;

// The client, logged in through LoginUI, and a Peer on new accounts with avatars (bytes 1, 2); Dispose exits a fight.
sealed class Duel : IDisposable
{
    /// <summary>
    /// Shared by all Duels, so each one gets new account names.
    /// </summary>
    static int accounts;
    public static CacheSvc Cache => MonoSingleton<CacheSvc>.Instance;
    public readonly Peer p;
    public readonly long peerUid;
    /// <summary>
    /// Completed with the port in the constructor: the third Duel on port 5000 is "duel3_5000", and
    /// its peer account is "peer_duel3_5000".
    /// </summary>
    public readonly string name = $"duel{++accounts}_";
    readonly World w;
    /// <summary>
    /// Every connection opened; Dispose closes all of them.
    /// </summary>
    readonly List<PENet.KCPNet<Peer, Msg>> nets = new();

    public Duel(World w, bool fight = false)
    {
        this.w = w;
        // Account logs this connection in as each new user in turn, so it ends logged in as the
        // peer account.
        p = Connect();
        name += w.Port;
        Account(name, 1);
        peerUid = Account("peer_" + name, 2);
        w.ToLogin();
        w.Login(name);
        w.Wait(() => w.Shown("LobbyUI"));
        if (fight)
        {
            Fight();
        }
    }

    Peer Connect()
    {
        nets.Add(Peer.Connect(w));
        // The session of the connection just added.
        return nets[^1].clientSession;
    }

    long Account(string user, byte b)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(new[] { b }), "file", "a.jpg" } };
        // Uploads the single byte b as a.jpg and keeps the response body as the head value of the
        // role. Both .Result calls block until the reply comes.
        string head = new HttpClient().PostAsync($"http://127.0.0.1:{w.HttpPort}/api/file/uploadimage", form).Result.Content.ReadAsStringAsync().Result;
        p.Ask(new Msg { cmd = CMD.ReqReg, reqReg = new ReqReg { Username = user, Password = "pw" } }, CMD.RspReg);
        // Every account gets role 3 and the role name "role_" plus the user name.
        var role = new ReqCreateRole { uid = Login(p, user), roleId = 3, roleName = "role_" + user, head = head };
        p.Ask(new Msg { cmd = CMD.ReqCreateRole, reqCreateRole = role }, CMD.RspCreateRole);
        return role.uid;
    }

    static long Login(Peer peer, string name) =>
        peer.Ask(new Msg { cmd = CMD.ReqLogin, reqLogin = new ReqLogin { username = name, password = "pw" } }, CMD.RspLogin).rspLogin.uid;

    public void Dispose()
    {
        // Leaves the fight first, so the next test starts from the lobby. Then all connections are
        // closed.
        if (w.Shown("FightUI"))
        {
            Exit();
        }
        nets.ForEach(n => n.CloseClient());
    }

    // The client's account logged in elsewhere, as when its process is gone.
    public Peer Offline()
    {
        Peer off = Connect();
        Login(off, name);
        return off;
    }

    public void Restart()
    {
        // Imitates a fresh start: the state is cleared and LoginUI shown before the account logs
        // in again.
        Cache.ClientState = ClientStateEnum.None;
        MonoSingleton<UIMgr>.Instance.SwitchUI<LoginUI>();
        w.Login(name);
    }

    public void Match(bool confirm = false)
    {
        w.Do("click", "LobbyUI/btn_matchstart");
        w.Wait(() => w.Shown("LobbyUI/match_panel"));
        // The peer joins the queue, which completes the room and brings up the confirm panel.
        Send(CMD.ReqJoinMatch);
        w.Wait(() => w.Shown("LobbyUI/confirm_panel"));
        if (confirm)
        {
            w.Do("click", "LobbyUI/confirm_panel/btn_confirm");
        }
    }

    // A peer's message (from another session: for the client); the server reads the body of cmd.
    public void Send(CMD cmd, int progress = 100, float x = 0, float y = 0, Peer from = null) => (from ?? p).SendMsg(new Msg
    {
        cmd = cmd,
        reqJoinMatch = new ReqJoinMatch { uid = peerUid },
        sndConfirm = new SndConfirm { uid = peerUid },
        sndLoadPrg = new SndLoadPrg { uid = from == null ? peerUid : Cache.UId, progress = progress },
        sndRoleState = new SndRoleState { uid = peerUid, roleState = new RoleState { pos = new NetVector2(x, y) } },
        reqExitBattle = new ReqExitBattle { uid = peerUid },
    });

    public void Fight()
    {
        Match(true);
        Send(CMD.SndConfirm);
        w.Wait(() => w.Shown("LoadUI"));
        Send(CMD.SndLoadPrg);
        Spawned(w);
    }

    /// <summary>
    /// A fight counts as ready once FightUI is shown and all three monsters exist.
    /// </summary>
    public static void Spawned(World w) => w.Wait(() => w.Shown("FightUI") && Dic("monster").Count == 3);

    public void Exit()
    {
        // Escape opens the exit panel, whose button returns to the lobby. The peer then leaves the
        // battle too.
        Dev("key Escape");
        Dev("click FightUImgr/GameExit/btn_exit");
        w.Wait(() => w.Shown("LobbyUI"));
        Send(CMD.ReqExitBattle);
    }

    public static void Dev(string line)
    {
        // Device answers an empty string when the command ran; any other text fails the test. One
        // frame then lets the game react.
        Assert.Equal("", Host.Device.Execute(line));
        Player.Frame();
    }

    /// <summary>
    /// Reads only non-public instance fields of the object's own class. A missing name gives a null
    /// field and so a NullReferenceException.
    /// </summary>
    public static object Field(object o, string name) =>
        o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    public static Dictionary<long, GameObject> Dic(string name) =>
        FightMgr.Instance == null ? new() : (Dictionary<long, GameObject>)Field(FightMgr.Instance, name + "Dic");

    public static void AskState() => MonoSingleton<NetSvc>.Instance.ReqClientState();

    public Msg Await(CMD cmd, Func<Msg, bool> ok)
    {
        Msg m;
        // Messages of this command that fail ok are dropped until one passes.
        while (!ok(m = p.Expect(cmd)))
        {
        }
        return m;
    }
}

[Collection("World")]
public class MatchTests
{
    readonly World w;

    public MatchTests(World world)
    {
        w = world;
    }

    /// <summary>
    /// Confirmations as "confirmed/2".
    /// </summary>
    string Count => w.Text("LobbyUI/confirm_panel/text_confirmCount");

    /// <summary>
    /// Paths without "UI" are taken as inside LobbyUI: "match_panel" becomes "LobbyUI/match_panel",
    /// while "LoadUI" is kept.
    /// </summary>
    bool Shown(string path) => w.Shown(path.Contains("UI") ? path : "LobbyUI/" + path);

    /// <summary>
    /// When a state is given, the client's cached state must match it as well.
    /// </summary>
    void Until(string path, ClientStateEnum? state = null) => w.Wait(() => Shown(path) && (state == null || state == Cache.ClientState));

    [Fact]
    public void MatchStartsCancelsCompletesWithAvatarsAndCountsConfirms()
    {
        using var d = new Duel(w);
        w.Do("click", "LobbyUI/btn_matchstart");
        w.Wait(() => Shown("match_panel") && !Shown("btn_matchstart"));
        // Asked by the peer connection, but for the client's user id: starting a match completes
        // the daily task.
        Msg tasks = d.p.Ask(new Msg { cmd = CMD.ReqTask, reqTask = new ReqTask { uid = Cache.UId } }, CMD.RspGetTask);
        Assert.Contains(tasks.rspTask.UserTask, t => t.Description == "每日游戏" && t.IsCompleted);
        w.Do("click", "LobbyUI/match_panel/btn_matchclose");
        w.Wait(() => !Shown("match_panel") && Shown("btn_matchstart"));

        d.Match();
        Assert.Equal("0/2", Count);
        Texture2D Head(int i) => (Texture2D)w.Find("LobbyUI/confirm_panel/image_headArr" + i).GetComponent<RawImage>().texture;
        // The heads are the bytes 1 and 2 uploaded by Duel's Account.
        w.Wait(() => Head(0)?.bytes[0] == 1 && Head(1)?.bytes[0] == 2);
        w.Do("click", "LobbyUI/confirm_panel/btn_confirm");
        w.Wait(() => Count == "1/2");
        d.Send(CMD.SndConfirm);
        Until("LoadUI");
        // The peer's confirmation completes the room and opens LoadUI.
        Assert.Equal("2/2", Count);
        d.Send(CMD.SndLoadPrg);
        Until("FightUI");
    }

    [Fact]
    public void LoadingShowsBothPlayersAndProgressThenTheFight()
    {
        using var d = new Duel(w);
        string Item(int i, string text) => w.Text($"LoadUI/userItems{i}/Text_{text}");
        d.Match(true);
        d.Send(CMD.SndConfirm);
        Until("LoadUI");
        // Both players start at 0%; the client then reports its own 100% by itself.
        Assert.Equal(new[] { "role_" + d.name, "0%", "role_peer_" + d.name, "0%" }, new[] { Item(0, "name"), Item(0, "progress"), Item(1, "name"), Item(1, "progress") });
        w.Wait(() => Item(0, "progress") == "100%");
        d.Send(CMD.SndLoadPrg, 40);
        w.Wait(() => Item(1, "progress") == "40%");
        d.Send(CMD.SndLoadPrg);
        Spawned(w);
        Assert.False(Shown("LoadUI"));
    }

    [Fact]
    public void RestartRestoresMatchAndConfirmThatCountsEitherPlayerAndDisbands()
    {
        using var d = new Duel(w);
        w.Do("click", "LobbyUI/btn_matchstart");
        Until("match_panel");
        d.Restart();
        // A restart while queued must bring the match panel back with the Match state.
        Until("match_panel", ClientStateEnum.Match);

        d.Send(CMD.ReqJoinMatch);
        Until("confirm_panel");
        // Takes the account over elsewhere before the restart, as when the process is gone.
        d.Offline();
        d.Restart();
        Until("confirm_panel", ClientStateEnum.RoomConfirm);
        Assert.Equal("0/2", Count);
        // Already there: the peer's confirm missed while away is counted; unconfirmed, the room disbands.
        Peer off = d.Offline();
        d.Send(CMD.SndConfirm);
        off.Expect(CMD.NtfConfirm);
        Assert.Equal("0/2", Count);
        AskState();
        // The client shows the missed confirmation only after asking for its state.
        w.Wait(() => Count == "1/2");
        // Without the client's confirmation the room breaks up and the lobby's start button
        // returns.
        w.Wait(() => !Shown("confirm_panel") && Shown("btn_matchstart"));
    }

    [Fact]
    public void RestartRestoresLoad()
    {
        using var d = new Duel(w);
        d.Match(true);
        d.Offline();
        d.Send(CMD.SndConfirm);
        d.p.Expect(CMD.NtfStartLoad);
        d.Restart();
        Until("LoadUI", ClientStateEnum.RoomLoad);
        // After the restart the peer sees the client at 100% again.
        d.Await(CMD.NtfLoadPrg, m => m.ntfLoadPrg.progressArr[0] == 100);
        // Already there: the progress is sent again.
        AskState();
        d.Await(CMD.NtfLoadPrg, m => m.ntfLoadPrg.progressArr[0] == 100);
        d.Send(CMD.SndLoadPrg);
        Spawned(w);
    }

    [Fact]
    public void RestartRestoresFight()
    {
        using var d = new Duel(w);
        d.Match(true);
        Peer off = d.Offline();
        d.Send(CMD.SndConfirm);
        // The client's 100% is sent from its offline session (from makes the uid the client's),
        // and then the peer's.
        d.Send(CMD.SndLoadPrg, 100, 0, 0, off);
        d.Send(CMD.SndLoadPrg);
        d.p.Expect(CMD.NtfSpawnMonster);
        d.Restart();
        Spawned(w);
        Assert.Equal((ClientStateEnum.RoomFight, 3, 2), (Cache.ClientState, Dic("weapon").Count, Dic("role").Count));

        // Already there: the same roles are resynced, a monster missing here comes back beside the others,
        // and the server's states reach the roles again.
        GameObject[] roles = Dic("role").Values.ToArray();
        GameObject other = Dic("role")[d.peerUid];
        d.Offline();
        d.Send(CMD.SndRoleState, 0, 5, 3);
        // Index 1 is the peer's role.
        d.Await(CMD.NtfSyncRole, m => m.ntfSyncRole.roleStates[1].pos.x == 5);
        // Removed only on the client, so the next state request must spawn it again.
        FightMgr.Instance.RemoveMonster(Dic("monster")[1].GetComponent<SyncMonster>());
        AskState();
        w.Wait(() => Dic("monster").Count == 3);
        void At(float y) => w.Wait(() => Vector2.Distance(other.transform.position, new Vector2(5, y)) < 0.2f);
        At(3);
        // The same GameObjects are kept, not recreated.
        Assert.Equal(roles, Dic("role").Values.ToArray());
        d.Send(CMD.SndRoleState, 0, 5, -3);
        At(-3);
    }
}
