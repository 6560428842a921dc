// Stand-in of the game server: start and stop, the dispatch of the client's messages, accounts, friends, chat,
// tasks and the bag, all in memory (the match and battle are in Battle.cs, the avatar side in Http.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using PENet;
using Protocol;
using Protocol.Body;
using Protocol.DBModel;

namespace Server
{
    public partial class GameServer
    {
        /// <summary>Seconds a matched room waits for both confirms before it is disbanded.</summary>
        public float ConfirmSeconds = 15;
        /// <summary>Seconds from the start of the fight to the spawn of roles, weapons and monsters.</summary>
        public float FightSpawnDelay = 1;
        /// <summary>Hit points of a spawned monster (one per hit).</summary>
        public int MonsterHp = 3;
        /// <summary>Units per second a monster walks toward the nearest role.</summary>
        public float MonsterSpeed = 1.5f;

        private class Account
        {
            public long uid;
            public string name, password;
            public User user;
            public bool loggedIn;
            public ServerSession session;
            public Room room;
            public Bag bag = new Bag { MasonryNum = 5, SpiritNum = 0, LoveNum = 2 };
            public UserTask[] tasks =
            {
                new UserTask { Description = "每日登录", Condition = "登录游戏一次", Reward = "金币", RewardNumber = 100 },
                new UserTask { Description = "每日游戏", Condition = "开始一次匹配", Reward = "金币", RewardNumber = 50 },
                new UserTask { Description = "友情延续", Condition = "给好友发一条消息", Reward = "金币", RewardNumber = 20 },
            };
            public HashSet<long> friends = new HashSet<long>();
            public Dictionary<string, int> taskData = new Dictionary<string, int>();
        }

        private readonly int udpPort, httpPort;
        private readonly object sync = new object();
        private readonly Dictionary<long, Account> accounts = new Dictionary<long, Account>();
        private readonly List<(FriendRequestDTO dto, long to)> requests = new List<(FriendRequestDTO, long)>();
        private readonly List<ChatMessage> chats = new List<ChatMessage>();
        private long nextUid = 1000, nextRequest = 1;
        private KCPNet<ServerSession, Msg> net;
        private HttpListener http;
        private Timer timer;

        public GameServer(int udpPort, int httpPort)
        {
            this.udpPort = udpPort;
            this.httpPort = httpPort;
        }

        /// <summary>Listens on UDP 127.0.0.1:udpPort and http://127.0.0.1:httpPort/; returns once both are bound.</summary>
        public void Start()
        {
            net = new KCPNet<ServerSession, Msg>();
            ServerSession.Current = this;
            net.StartAsServer("127.0.0.1", udpPort);
            StartHttp();
            timer = new Timer(Tick, null, 100, 100);
        }

        public void Stop()
        {
            timer?.Dispose();
            net?.CloseServer();
            http?.Close();
        }

        internal void Dropped(ServerSession s)
        {
            lock (sync)
            {
                foreach (Account a in accounts.Values.Where(a => a.session == s))
                {
                    a.session = null;
                }
            }
        }

        internal void Handle(ServerSession s, Msg m)
        {
            lock (sync)
            {
                try
                {
                    Dispatch(s, m);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Server: {m?.cmd} failed: {e}");
                }
            }
        }

        private void Dispatch(ServerSession s, Msg m)
        {
            switch (m.cmd)
            {
                case CMD.ReqPing:
                    Send(s, new Msg { cmd = CMD.RspPing, rspPing = new RspPing { pid = m.reqPing.pid } });
                    break;
                case CMD.ReqClientState:
                    ClientState(s, Find(m.reqClientState.uid));
                    break;
                case CMD.ReqReg:
                    Register(s, m.reqReg);
                    break;
                case CMD.ReqLogin:
                    Login(s, m.reqLogin);
                    break;
                case CMD.ReqCreateRole:
                    CreateRole(s, m.reqCreateRole);
                    break;
                case CMD.ReqLogout:
                    Logout(s, Find(m.reqLogout.uid));
                    break;
                case CMD.ReqFriends:
                    SendFriends(s, Find(m.reqFriends.UId));
                    break;
                case CMD.ReqAddFriend:
                    AddFriend(m.reqAddFriend.UId, m.reqAddFriend.FriendUId);
                    break;
                case CMD.ReqGetFriendRqequests:
                    Send(s, new Msg
                    {
                        cmd = CMD.rspGetUserNotices,
                        rspGetFriendRequests = new RspGetFriendRequests
                        {
                            FriendRequests = requests.Where(r => r.to == m.reqGetFriendRequests.UserId).Select(r => r.dto).ToList()
                        }
                    });
                    break;
                case CMD.ReqAcceptFriend:
                    EndRequest(m.reqAcceptFriend.RequestId, true);
                    break;
                case CMD.ReqRejectFriend:
                    EndRequest(m.reqRejectFriend.RequestId, false);
                    break;
                case CMD.ReqDeleFriend:
                    Find(m.reqDeleFriend.UId)?.friends.Remove(m.reqDeleFriend.FriendUId);
                    Find(m.reqDeleFriend.FriendUId)?.friends.Remove(m.reqDeleFriend.UId);
                    break;
                case CMD.ReqSendMessage:
                    chats.Add(m.chatMessage);
                    SendChat(s, m.chatMessage.SendUID, m.chatMessage.ReceiverUID);
                    break;
                case CMD.ReqChatHistory:
                    SendChat(s, m.reqChatHistory.uId, m.reqChatHistory.friendUId);
                    break;
                case CMD.ReqTask:
                    Send(s, new Msg { cmd = CMD.RspGetTask, rspTask = new RspTask { UserTask = Find(m.reqTask.uid)?.tasks ?? new UserTask[0] } });
                    break;
                case CMD.SndTaskChange:
                    TaskChange(Find(m.taskChange.UId), m.taskChange.description, m.taskChange.isCompleted);
                    break;
                case CMD.SndTaskDataChange:
                    Account ta = Find(m.reqChangeTaskDatas.UId);
                    if (ta != null)
                    {
                        ta.taskData[m.reqChangeTaskDatas.TaskType] = ta.taskData.GetValueOrDefault(m.reqChangeTaskDatas.TaskType) + 1;
                    }
                    break;
                case CMD.ReqBag:
                    Send(s, new Msg { cmd = CMD.ReqGetBag, rspBag = new RspGetBag { bag = Find(m.reqBag.UId)?.bag ?? new Bag() } });
                    break;
                default:
                    HandleGame(s, m);
                    break;
            }
        }

        private Account Find(long uid)
        {
            return accounts.GetValueOrDefault(uid);
        }

        private static void Send(ServerSession s, Msg m)
        {
            if (s != null && s.IsConnected())
            {
                s.SendMsg(m);
            }
        }

        private void Register(ServerSession s, ReqReg req)
        {
            string error = null;
            if (string.IsNullOrEmpty(req.Username) || string.IsNullOrEmpty(req.Password))
            {
                error = "用户名或密码不能为空";
            }
            else if (accounts.Values.Any(a => a.name == req.Username))
            {
                error = "用户名已存在";
            }
            else
            {
                long uid = nextUid++;
                accounts[uid] = new Account { uid = uid, name = req.Username, password = req.Password };
            }
            Send(s, new Msg { cmd = CMD.RspReg, rspReg = new RspReg { LoginEnum = error == null ? LoginEnum.Success : LoginEnum.Failure, Error = error } });
        }

        private void Login(ServerSession s, ReqLogin req)
        {
            Account a = accounts.Values.FirstOrDefault(x => x.name == req.username);
            string error = a == null ? "用户不存在" : a.password != req.password ? "密码错误" : null;
            var rsp = new RspLogin { loginEnum = error == null ? LoginEnum.Success : LoginEnum.Failure, error = error };
            if (error == null)
            {
                a.loggedIn = true;
                Bind(a, s);
                rsp.uid = a.uid;
                rsp.user = a.user;
            }
            Send(s, new Msg { cmd = CMD.RspLogin, rspLogin = rsp });
        }

        private void CreateRole(ServerSession s, ReqCreateRole req)
        {
            Account a = Find(req.uid);
            string error = a == null ? "用户不存在" : a.user != null ? "角色已存在" : string.IsNullOrEmpty(req.roleName) ? "角色名不能为空"
                : req.roleId < 1 || req.roleId > 4 ? "角色不存在" : null;
            if (error == null)
            {
                a.user = new User { RoleId = req.roleId, RoleName = req.roleName, Head = req.head ?? "" };
            }
            Send(s, new Msg
            {
                cmd = CMD.RspCreateRole,
                rspCreateRole = new RspCreateRole { createRoleEnum = error == null ? CreateRoleEnum.Success : CreateRoleEnum.Failure, user = a?.user, error = error }
            });
        }

        private void Logout(ServerSession s, Account a)
        {
            if (a != null)
            {
                a.loggedIn = false;
                a.session = null;
                queue.Remove(a);
            }
            Send(s, new Msg { cmd = CMD.RspLogout });
        }

        private void SendFriends(ServerSession s, Account a)
        {
            Friends[] list = a == null ? new Friends[0] : a.friends.Select(Find).Where(f => f != null)
                .Select(f => new Friends { FriendUId = f.uid, roleName = f.user?.RoleName ?? f.name, Head = f.user?.Head ?? "" }).ToArray();
            Send(s, new Msg { cmd = CMD.RspGetUserFriends, rspFriedns = new RspFriedns { FriendsList = list } });
        }

        private void AddFriend(long uid, long friendUid)
        {
            Account a = Find(uid);
            if (a != null && Find(friendUid) != null && uid != friendUid && !a.friends.Contains(friendUid)
                && !requests.Any(r => r.dto.SenderId == uid && r.to == friendUid || r.dto.SenderId == friendUid && r.to == uid))
            {
                requests.Add((new FriendRequestDTO { Id = nextRequest++, SenderId = uid }, friendUid));
            }
        }

        private void EndRequest(long id, bool accept)
        {
            int i = requests.FindIndex(r => r.dto.Id == id);
            if (i < 0)
            {
                return;
            }
            (FriendRequestDTO dto, long to) = requests[i];
            requests.RemoveAt(i);
            if (accept)
            {
                Find(dto.SenderId)?.friends.Add(to);
                Find(to)?.friends.Add(dto.SenderId);
            }
        }

        private void SendChat(ServerSession s, long uid, long friendUid)
        {
            ChatMessage[] history = chats.Where(c => c.SendUID == uid && c.ReceiverUID == friendUid || c.SendUID == friendUid && c.ReceiverUID == uid).ToArray();
            Send(s, new Msg { cmd = CMD.RspChatMessage, rspChatMessage = new RspChatMessage { chatList = history } });
        }

        private static void TaskChange(Account a, string description, bool done)
        {
            UserTask task = a?.tasks.FirstOrDefault(t => t.Description == description);
            if (task != null && done && !task.IsCompleted)
            {
                task.IsCompleted = true;
                if (task.Reward == "金币")
                {
                    a.bag.GoldCoinsNum += task.RewardNumber;
                }
            }
        }
    }
}
