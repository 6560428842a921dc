// Replacement of the PENet (KCP networking) library: sessions over plain UDP on loopback, written from
// its callers (NetSvc, ClientSession, the server stand-in). One datagram is one packet: a kind byte,
// then the payload (a session id for Welcome, Newtonsoft JSON of the message for Data).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PENet
{
    public abstract class KCPMsg
    {
    }

    public enum KCPLogColor { None, Red, Green, Blue, Yellow, Magenta, Cyan }

    public static class KCPTool
    {
        public static Action<KCPLogColor, string> ColorLogFunc;

        internal const byte Hello = 1, Welcome = 2, Data = 3, Ping = 4, Bye = 5;
        internal const int TickMs = 1000, TimeoutMs = 4000;
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        internal static void Log(KCPLogColor color, string text)
        {
            ColorLogFunc?.Invoke(color, text);
        }
    }

    public abstract class KCPSession<T> where T : KCPMsg, new()
    {
        private readonly object stateLock = new object();
        private volatile bool connected;
        private DateTime lastRecv;
        private IPEndPoint remote;
        private Action<byte[]> sendRaw;
        private Action onClosed;

        public uint SessionID { get; private set; }

        protected abstract void OnConnected();
        protected abstract void OnDisConnected();
        protected abstract void OnReciveMsg(T msg);
        protected abstract void OnUpdate(DateTime now);

        public bool IsConnected()
        {
            return connected;
        }

        public void SendMsg(T msg)
        {
            if (!connected)
            {
                return;
            }
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(msg, KCPTool.Json));
            byte[] data = new byte[json.Length + 1];
            data[0] = KCPTool.Data;
            json.CopyTo(data, 1);
            // Each message goes out once, as a single datagram with nothing resent. A lost
            // datagram is simply gone, and a message too large for one datagram fails inside Send,
            // which swallows the error. KCP, by contrast, resends lost segments, delivers them in
            // order and splits a large message into several segments.
            sendRaw(data);
        }

        public void CloseSession()
        {
            Close(true, "closed");
        }

        internal void Bind(IPEndPoint remote, Action<byte[]> sendRaw, Action onClosed)
        {
            this.remote = remote;
            this.sendRaw = sendRaw;
            this.onClosed = onClosed;
        }

        internal void Connect(uint sid)
        {
            lock (stateLock)
            {
                if (connected)
                {
                    return;
                }
                SessionID = sid;
                lastRecv = DateTime.Now;
                connected = true;
            }
            KCPTool.Log(KCPLogColor.Green, $"Session {sid} connected with {remote}.");
            OnConnected();
        }

        internal void Receive(byte[] data)
        {
            lastRecv = DateTime.Now;
            if (data[0] == KCPTool.Data && connected)
            {
                OnReciveMsg(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data, 1, data.Length - 1), KCPTool.Json));
            }
            else if (data[0] == KCPTool.Bye)
            {
                Close(false, "closed by the peer");
            }
        }

        internal void Tick(DateTime now)
        {
            if (!connected)
            {
                return;
            }
            if ((now - lastRecv).TotalMilliseconds > KCPTool.TimeoutMs)
            {
                Close(false, "timed out");
                return;
            }
            sendRaw(new byte[] { KCPTool.Ping });
            OnUpdate(now);
        }

        private void Close(bool tellPeer, string why)
        {
            lock (stateLock)
            {
                if (!connected)
                {
                    return;
                }
                connected = false;
            }
            if (tellPeer)
            {
                sendRaw(new byte[] { KCPTool.Bye });
            }
            KCPTool.Log(KCPLogColor.Yellow, $"Session {SessionID} disconnected: {why}.");
            onClosed?.Invoke();
            OnDisConnected();
        }
    }

    public class KCPNet<T, K> where T : KCPSession<K>, new() where K : KCPMsg, new()
    {
        public T clientSession;

        private UdpClient udp;
        private IPEndPoint serverEP;
        private volatile bool closed;
        private uint lastSid;
        private readonly ConcurrentDictionary<IPEndPoint, T> sessions = new ConcurrentDictionary<IPEndPoint, T>();

        public void StartAsClient(string ip, int port)
        {
            serverEP = new IPEndPoint(IPAddress.Parse(ip), port);
            clientSession = new T();
            clientSession.Bind(serverEP, data => Send(data, serverEP), null);
            Start(new UdpClient(0, serverEP.AddressFamily), "Client");
        }

        // Sends a handshake every interval ms until the server answers (true) or maxintervalSum ms are spent (false).
        public async Task<bool> ConnectServer(int interval, int maxintervalSum = 5000)
        {
            for (int waited = 0; !closed; waited += interval)
            {
                if (clientSession.IsConnected())
                {
                    return true;
                }
                if (waited >= maxintervalSum)
                {
                    break;
                }
                Send(new byte[] { KCPTool.Hello }, serverEP);
                await Task.Delay(interval).ConfigureAwait(false);
            }
            KCPTool.Log(KCPLogColor.Red, $"Connect to {serverEP} failed.");
            return false;
        }

        public void CloseClient()
        {
            clientSession?.CloseSession();
            Stop();
        }

        public void StartAsServer(string ip, int port)
        {
            Start(new UdpClient(new IPEndPoint(IPAddress.Parse(ip), port)), "Server");
            KCPTool.Log(KCPLogColor.Green, $"Server started on {ip}:{port}.");
        }

        public void CloseServer()
        {
            foreach (T session in sessions.Values)
            {
                session.CloseSession();
            }
            Stop();
        }

        private void Start(UdpClient client, string name)
        {
            udp = client;
            udp.Client.ReceiveTimeout = 100;
            new Thread(Loop) { IsBackground = true, Name = "KCPNet " + name }.Start();
        }

        private void Stop()
        {
            closed = true;
            udp.Close();
        }

        private void Send(byte[] data, IPEndPoint ep)
        {
            try
            {
                udp.Send(data, data.Length, ep);
            }
            catch (Exception)
            {
                // closed socket or unreachable peer: a lost datagram
            }
        }

        private void Loop()
        {
            DateTime next = DateTime.Now;
            while (!closed)
            {
                try
                {
                    IPEndPoint ep = null;
                    byte[] data = null;
                    try
                    {
                        data = udp.Receive(ref ep);
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    if (data != null && data.Length > 0)
                    {
                        Handle(data, ep);
                    }
                    if (DateTime.Now >= next)
                    {
                        next = DateTime.Now.AddMilliseconds(KCPTool.TickMs);
                        clientSession?.Tick(DateTime.Now);
                        foreach (T session in sessions.Values)
                        {
                            session.Tick(DateTime.Now);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!closed)
                    {
                        KCPTool.Log(KCPLogColor.Red, "KCPNet error: " + e);
                    }
                }
            }
        }

        private void Handle(byte[] data, IPEndPoint ep)
        {
            if (clientSession != null)
            {
                if (!ep.Equals(serverEP))
                {
                    return;
                }
                if (data[0] == KCPTool.Welcome && data.Length >= 5)
                {
                    clientSession.Connect(BitConverter.ToUInt32(data, 1));
                }
                else
                {
                    clientSession.Receive(data);
                }
                return;
            }
            if (data[0] == KCPTool.Hello)
            {
                bool isNew = !sessions.TryGetValue(ep, out T session);
                if (isNew)
                {
                    session = new T();
                    session.Bind(ep, data => Send(data, ep), () => sessions.TryRemove(ep, out _));
                    sessions[ep] = session;
                }
                uint sid = isNew ? ++lastSid : session.SessionID;
                byte[] welcome = new byte[5];
                welcome[0] = KCPTool.Welcome;
                BitConverter.GetBytes(sid).CopyTo(welcome, 1);
                Send(welcome, ep);
                if (isNew)
                {
                    session.Connect(sid);
                }
            }
            else if (sessions.TryGetValue(ep, out T session))
            {
                session.Receive(data);
            }
        }
    }
}
