/*
 * Owns the KCP client connection, dispatches incoming messages to handlers registered by command,
 * and watches the link with pings. Init connects and Update polls the connect task, retrying on
 * failure and, on success, requesting client state and starting a ping every three seconds.
 * Received messages are queued under a lock, and Update handles at most one per frame. The
 * client-state reply restores the UI after a reconnect by comparing the server's state with the
 * cached one.
 */
using PEUtils;
using PENet;
using Protocol;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Protocol.Body;

public class NetSvc : SvcRoot<NetSvc>
{
    public string ip;
    public int port;

    public System.Action OnConnected;

    /// <summary>
    /// A single shared string instance serves as the monitor for every access to msgPackQueue.
    /// </summary>
    public static readonly string pkgque_lock = "pkgque_lock";

    private KCPNet<ClientSession, Msg> client = null;

    private Queue<Msg> msgPackQueue = null;

    /// <summary>
    /// Non-null while a connection attempt is pending; Update clears it after success.
    /// </summary>
    private Task<bool> checkTask = null;

    private Dictionary<CMD, System.Action<Msg>> msgHandleDic = null;

    public override void Init()
    {
        base.Init();
        msgPackQueue = new Queue<Msg>();
        msgHandleDic = new Dictionary<CMD, System.Action<Msg>>();
        KCPTool.ColorLogFunc = KCPColorLog;
        client = new KCPNet<ClientSession, Msg>();
        client.StartAsClient(ip, port);
        checkTask = client.ConnectServer(100, 5000);
        AddMsgHandle(CMD.RspPing, RspPing);
        AddMsgHandle(CMD.RspClientState, RspClientState);
    }

    /// <summary>
    /// Null when there is no client or session yet, otherwise the session's own connection flag.
    /// </summary>
    public bool? IsConnected
    {
        get { return client?.clientSession?.IsConnected(); }
    }
    private int pingId = 0;
    private Dictionary<int, System.DateTime> pingDic = new Dictionary<int, System.DateTime>();
    void ReqPing()
    {
        Msg msg = new Msg
        {
            cmd = CMD.ReqPing,
            reqPing = new ReqPing
            {
                pid = ++pingId,
                uid = MonoSingleton<CacheSvc>.Instance.UId
            }
        };
        SendMsg(msg);
        // pingDic holds pings still waiting for a reply and any reply clears it, so a nonzero
        // count at send time means earlier pings went unanswered.
        if (pingDic.Count > 0)
        {
            this.ColorLog(LogColor.Red, $"超时次数：{pingDic.Count} ping:null ms");
            // With no replies, pings 1 to 4 stay pending; when ping 5 is sent the count is 4,
            // which exceeds 3, so pinging stops and a new client starts connecting, and Update
            // resumes pinging once it connects.
            if (pingDic.Count > 3)//取消当前的Ping操作，断开连接，重设连接任务
            {
                CancelInvoke("ReqPing");
                pingDic.Clear();
                client.CloseClient();
                client = new KCPNet<ClientSession, Msg>();
                client.StartAsClient(ip, port);
                checkTask = client.ConnectServer(100, 5000);
                return;
            }
        }
        pingDic.Add(pingId, System.DateTime.Now);
    }

    void RspPing(Msg msg)
    {
        RspPing rsp = msg.rspPing;
        // A reply for a ping no longer in the table, such as one sent before a reset, is ignored.
        if (pingDic.TryGetValue(rsp.pid, out System.DateTime lastTime))
        {
            System.TimeSpan ts = System.DateTime.Now - lastTime;
            this.ColorLog(LogColor.Cyan, $"ping:{ts.TotalMilliseconds} ms");
            pingDic.Clear();
        }
    }

    private void OnDestroy()
    {
        if (client != null && client.clientSession != null)
        {
            client.CloseClient();
        }
    }
    private void Update()
    {
        if (checkTask != null && checkTask.IsCompleted)
        {
            if (checkTask.Result)
            {
                this.ColorLog(LogColor.Green, "Connect Server Success.");
                OnConnected?.Invoke();
                checkTask = null;
                Invoke("ReqClientState", 1f);
                InvokeRepeating("ReqPing", 1f, 3f);
            }
            else
            {
                this.Warn("Connect Server Failed,Retry...");
                checkTask = client.ConnectServer(100, 5000);
            }
        }
        // Handles one queued message per frame and only while a session exists; otherwise messages
        // wait in the queue.
        if (client != null && client.clientSession != null && msgPackQueue.Count > 0)
        {
            lock (pkgque_lock)
            {
                Msg msg = msgPackQueue.Dequeue();
                HandleMsg(msg);
            }
        }
    }

    public void AddMsgQueue(Msg msg)
    {
        lock (pkgque_lock)
        {
            msgPackQueue.Enqueue(msg);
        }
    }

    public void SendMsg(Msg msg)
    {
        // Without a connected session the message is dropped after logging an error; nothing is
        // kept for a retry.
        if (client.clientSession != null && client.clientSession.IsConnected())
            client.clientSession.SendMsg(msg);
        else this.Error("not connected,send failed.");
    }

    public void AddMsgHandle(CMD cmd, System.Action<Msg> handle)
    {
        // Dictionary.Add throws on a repeated command, so each command can have only one handler,
        // registered once.
        msgHandleDic.Add(cmd, handle);
    }

    private void HandleMsg(Msg msg)
    {
        // Commands with no registered handler are logged and discarded.
        if (msgHandleDic.TryGetValue(msg.cmd, out var handle))
        {
            handle(msg);
        }
        else
        {
            this.Error("not found handle " + msg.cmd.ToString());
        }
    }

    private void KCPColorLog(KCPLogColor c, string s)
    {
        // Converts between the two color enums by numeric value.
        this.ColorLog((LogColor)c, s);
    }

    public void ReqClientState()
    {
        // UId 0 means no login yet, so nothing is requested.
        if (MonoSingleton<CacheSvc>.Instance.UId == 0)
            return;
        SendMsg(new Msg
        {
            cmd = CMD.ReqClientState,
            reqClientState = new ReqClientState
            {
                uid = MonoSingleton<CacheSvc>.Instance.UId
            }
        });
    }

    public void SndEnterRoom()
    {
        SendMsg(new Msg
        {
            cmd = CMD.SndEnterRoom,
            sndEnterRoom = new SndEnterRoom
            {
                uid = MonoSingleton<CacheSvc>.Instance.UId,
                roomId = MonoSingleton<CacheSvc>.Instance.RoomId
            }
        });
    }

    void RspClientState(Msg msg)
    {
        RspClientState rsp = msg.rspClientState;
        ClientStateEnum stateEnum = rsp.clientState;
        CacheSvc cacheSvc = MonoSingleton<CacheSvc>.Instance;

        // Lobby and Match act only when the state changes; the room states also handle the
        // unchanged case by refreshing confirms, resending progress or resyncing the fight.
        if (stateEnum == ClientStateEnum.Lobby && cacheSvc.ClientState != ClientStateEnum.Lobby)
        {
            //切到大厅
            MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>().ResetUI();
        }

        if (stateEnum == ClientStateEnum.Match && cacheSvc.ClientState != ClientStateEnum.Match)
        {
            MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>().MatchStart();
        }
        if (stateEnum == ClientStateEnum.RoomConfirm)
        {
            LobbyUI lobbyUI = MonoSingleton<UIMgr>.Instance.SwitchUI<LobbyUI>();
            if (cacheSvc.ClientState != ClientStateEnum.RoomConfirm)
            {
                //进入确认
                cacheSvc.RoomId = rsp.roomConfirmState.roomId;
                cacheSvc.UserArr = rsp.roomConfirmState.userArr;
                lobbyUI.ReconnectConfirm(rsp.roomConfirmState.confirmArr);
            }
            else
            {
                lobbyUI.UpdateConfirm(rsp.roomConfirmState.confirmArr);
            }
            // Tells the server this client is in the room, on every confirm-state reply.
            SndEnterRoom();
        }

        if (stateEnum == ClientStateEnum.RoomLoad)
        {
            if (cacheSvc.ClientState != ClientStateEnum.RoomLoad)
            {
                //进入加载
                cacheSvc.RoomId = rsp.roomLoadState.roomId;
                cacheSvc.UserArr = rsp.roomLoadState.userArr;
                MonoSingleton<UIMgr>.Instance.SwitchUI<LoadUI>();
                MonoSingleton<LoadSys>.Instance.StartLoad();
            }
            else
            {
                //发送当前加载进度
                MonoSingleton<LoadSys>.Instance.SendPrg();
            }
            SndEnterRoom();
        }

        if (stateEnum == ClientStateEnum.RoomFight)
        {
            if (cacheSvc.ClientState != ClientStateEnum.RoomFight)
            {
                //进入战斗
                cacheSvc.RoomId = rsp.roomFightState.roomId;
                cacheSvc.UserArr = rsp.roomFightState.userArr;
                MonoSingleton<UIMgr>.Instance.SwitchUI<LoadUI>();
                MonoSingleton<LoadSys>.Instance.ReconnectStartLoad(rsp.roomFightState.roleStateArr, rsp.roomFightState.weaponObjectArr, rsp.roomFightState.monsterStateArr);
            }
            else
            {
                MonoSingleton<FightSys>.Instance.ReconnectSyncRole(rsp.roomFightState.roleStateArr,rsp.roomFightState.weaponObjectArr, rsp.roomFightState.monsterStateArr);
            }
        }
        // Caching the state last makes each comparison above use the previous state.
        cacheSvc.ClientState = stateEnum;
    }
}
