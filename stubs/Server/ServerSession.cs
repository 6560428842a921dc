// Stand-in of the game server: one client's session, handing its messages to the GameServer that started the listener.
using System;
using System.Threading;
using PENet;
using Protocol;

namespace Server
{
    public class ServerSession : KCPSession<Msg>
    {
        // Set around StartAsServer: the listener's thread inherits it, so each session finds its own server
        // even when several servers run in one process.
        internal static readonly AsyncLocal<GameServer> Starting = new AsyncLocal<GameServer>();
        internal static GameServer Latest;

        private GameServer server;

        protected override void OnConnected()
        {
            server = Starting.Value ?? Latest;
        }

        protected override void OnDisConnected()
        {
            server?.Dropped(this);
        }

        protected override void OnReciveMsg(Msg msg)
        {
            server?.Handle(this, msg);
        }

        protected override void OnUpdate(DateTime now)
        {
        }
    }
}
