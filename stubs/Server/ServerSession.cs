// Stand-in of the game server: one client's session, handing its messages to the GameServer that started the listener.
using System;
using PENet;
using Protocol;

namespace Server
{
    public class ServerSession : KCPSession<Msg>
    {
        // The server that started the listener (one a process).
        internal static GameServer Current;

        private GameServer server;

        protected override void OnConnected()
        {
            server = Current;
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
