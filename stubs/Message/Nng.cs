// Stand-in for the outside library's NNG messaging (Xmas12.Message.NNG): Pub/Sub and Req/Rep on this machine.
// "tcp://127.0.0.1:PORT" (or localhost) is a real TCP socket; listeners bind the loopback only. "inproc://NAME"
// and "ipc://NAME" reach listeners of the same process through a static registry (ipc is carried in-process
// here) that maps the name to an ephemeral loopback port. Frame: 4-byte little-endian length + UTF-8 "topic\njson".
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Xmas12.Log;

namespace Xmas12.Message.NNG.Serialization
{
    public enum SerializeType { Json }
}

namespace Xmas12.Message.NNG.Protocols
{
    using Xmas12.Message.NNG.Serialization;

    /// <summary>Listening, dialing, framing and the open links of the four sockets.</summary>
    public abstract class ProtocolSocket : IDisposable
    {
        private static readonly Dictionary<string, int> s_Names = new Dictionary<string, int>();
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<string> _names = new List<string>();
        private readonly List<TcpClient> _links = new List<TcpClient>();
        private readonly object _lock = new object();
        private protected volatile bool _disposed;

        /// <summary>Listens on url and hands each new link to onAccept on a background thread.</summary>
        private protected void Listen(string url, Action<TcpClient> onAccept)
        {
            bool local = ParseUrl(url, out _, out int port);
            var listener = new TcpListener(IPAddress.Loopback, local ? 0 : port);
            try
            {
                lock (s_Names)
                {
                    if (local && s_Names.ContainsKey(url)) throw new SocketException((int)SocketError.AddressAlreadyInUse);
                    listener.Start();
                    if (local) s_Names[url] = ((IPEndPoint)listener.LocalEndpoint).Port;
                }
            }
            catch (Exception ex) { LogHelper.Error($"NNG: cannot listen on {url}: {ex.Message}"); listener.Stop(); return; }
            lock (_lock) { _listeners.Add(listener); if (local) _names.Add(url); }
            Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient link = listener.AcceptTcpClient();
                        link.NoDelay = true;
                        if (Keep(link)) onAccept(link);
                    }
                }
                catch (Exception ex) { Fail($"listener on {url} stopped", ex); }
            });
        }

        private protected TcpClient Connect(string url, int timeoutMs)
        {
            if (ParseUrl(url, out string host, out int port))
            {
                lock (s_Names) if (!s_Names.TryGetValue(url, out port)) throw new SocketException((int)SocketError.ConnectionRefused);
                host = "127.0.0.1";
            }
            var link = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            try
            {
                if (!link.ConnectAsync(host, port).Wait(timeoutMs)) throw new TimeoutException("connect timed out");
                if (Keep(link)) return link;
                throw new ObjectDisposedException(GetType().Name);
            }
            catch { link.Close(); throw; }
        }

        /// <summary>True for inproc/ipc; host and port for tcp; ArgumentException otherwise.</summary>
        private protected static bool ParseUrl(string url, out string host, out int port)
        {
            host = null;
            port = 0;
            url = url ?? "";
            if (url.StartsWith("inproc://") || url.StartsWith("ipc://")) return true;
            int colon = url.LastIndexOf(':');
            if (!url.StartsWith("tcp://") || colon < 7 || !int.TryParse(url.Substring(colon + 1), out port))
                throw new ArgumentException("Unsupported NNG address: " + url);
            host = url.Substring(6, colon - 6);
            if (host == "localhost") host = "127.0.0.1";
            return false;
        }

        private protected static void Write(TcpClient link, string topic, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(topic + "\n" + json), frame = new byte[4 + body.Length];
            for (int i = 0; i < 4; i++) frame[i] = (byte)(body.Length >> (8 * i));
            body.CopyTo(frame, 4);
            lock (link) link.GetStream().Write(frame, 0, frame.Length);
        }

        /// <summary>Reads one frame; false when the peer closed the link.</summary>
        private protected static bool Read(TcpClient link, out string topic, out string json)
        {
            topic = json = null;
            byte[] head = ReadExactly(link.GetStream(), 4);
            int length = head == null ? 0 : head[0] | head[1] << 8 | head[2] << 16 | head[3] << 24;
            if (length < 0 || length > 64 << 20) throw new InvalidDataException("bad frame length " + length);
            byte[] body = head == null ? null : ReadExactly(link.GetStream(), length);
            if (body == null) return false;
            string text = Encoding.UTF8.GetString(body);
            int nl = text.IndexOf('\n');
            topic = nl < 0 ? text : text.Substring(0, nl);
            json = nl < 0 ? "" : text.Substring(nl + 1);
            return true;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = stream.Read(buffer, got, count - got)) <= 0) return null;
            return buffer;
        }

        private protected static bool IsClosed(TcpClient link)
        {
            try { return !link.Connected || (link.Client.Poll(0, SelectMode.SelectRead) && link.Client.Available == 0); }
            catch { return true; }
        }

        private bool Keep(TcpClient link)
        {
            lock (_lock) if (!_disposed) { _links.Add(link); return true; }
            link.Close();
            return false;
        }

        private protected TcpClient[] Links() { lock (_lock) return _links.ToArray(); }

        private protected void Drop(TcpClient link)
        {
            if (link == null) return;
            lock (_lock) _links.Remove(link);
            link.Close();
        }

        /// <summary>Logs a network failure, unless the socket is disposed or the process is ending.</summary>
        private protected void Fail(string what, Exception ex)
        {
            Exception root = ex.GetBaseException();
            if (!_disposed && !(root is ThreadAbortException)) LogHelper.Error($"NNG: {what}: {root.Message}");
        }

        private protected static void Run(Action body) => new Thread(() => body()) { IsBackground = true }.Start();

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _listeners.ForEach(l => l.Stop());
                lock (s_Names) _names.ForEach(n => s_Names.Remove(n));
                _links.ForEach(l => l.Close());
                _listeners.Clear(); _names.Clear(); _links.Clear();
            }
        }
    }

    /// <summary>Publisher: each message goes to every subscriber linked to any address it listens on.</summary>
    public class Pub : ProtocolSocket
    {
        public void PubListen(string url) => Listen(url, link => link.SendTimeout = 2000);

        /// <summary>Sends model as JSON under topic; returns how many subscribers it reached.</summary>
        public int PubSend<T>(string topic, T model, SerializeType type = SerializeType.Json)
        {
            string json = JsonConvert.SerializeObject(model);
            int reached = 0;
            foreach (TcpClient link in Links())
            {
                try
                {
                    if (IsClosed(link)) { Drop(link); continue; }
                    Write(link, topic, json);
                    reached++;
                }
                catch (Exception ex) { Fail("subscriber dropped", ex); Drop(link); }
            }
            return reached;
        }
    }

    /// <summary>Subscriber: dials in the background, retrying every 200 ms, also after a lost link.</summary>
    public class Sub : ProtocolSocket
    {
        private readonly List<string> _topics = new List<string>();

        /// <summary>(topic, json) of each message matching a subscribed prefix; raised on a background thread.</summary>
        public event Action<string, string> OnMessage;

        /// <summary>Receives topics starting with this prefix ("" = all).</summary>
        public void Subscribe(string topic) { lock (_topics) _topics.Add(topic ?? ""); }

        public void SubDial(string url)
        {
            ParseUrl(url, out _, out _);
            Run(() =>
            {
                while (!_disposed)
                {
                    TcpClient link = null;
                    try
                    {
                        link = Connect(url, 1000);
                        while (Read(link, out string topic, out string json)) Deliver(topic, json);
                    }
                    catch (Exception ex) { if (link != null) Fail($"link to {url} lost", ex); }
                    Drop(link);
                    if (!_disposed) Thread.Sleep(200);
                }
            });
        }

        private void Deliver(string topic, string json)
        {
            lock (_topics) if (!_topics.Any(t => topic.StartsWith(t, StringComparison.Ordinal))) return;
            try { OnMessage?.Invoke(topic, json); }
            catch (Exception ex) { LogHelper.Error(ex); }
        }

        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    /// <summary>Replier: answers each request with handler(topic, requestJson).</summary>
    public class Rep : ProtocolSocket
    {
        public void RepListen(string url, Func<string, string, string> handler) => Listen(url, link => Run(() =>
        {
            try
            {
                while (Read(link, out string topic, out string json))
                {
                    string reply = null;
                    try { reply = handler(topic, json); }
                    catch (Exception ex) { LogHelper.Error(ex); }
                    Write(link, topic, reply ?? "");
                }
            }
            catch (Exception ex) { Fail("request link failed", ex); }
            Drop(link);
        }));
    }

    /// <summary>Requester: one request at a time, over a kept link to the address last dialed.</summary>
    public class Req : ProtocolSocket
    {
        private readonly object _busy = new object();
        private string _url;
        private TcpClient _link;

        public void ReqDial(string url)
        {
            ParseUrl(url, out _, out _);
            _url = url;
        }

        /// <summary>Sends model as JSON; returns the reply JSON, or null on timeout, no server or an empty reply.</summary>
        public string Request(string topic, object model, int timeoutMs = 5000)
        {
            string json = JsonConvert.SerializeObject(model);
            lock (_busy)
            {
                try
                {
                    if (_link == null || IsClosed(_link)) { Drop(_link); _link = null; _link = Connect(_url ?? throw new InvalidOperationException("not dialed"), timeoutMs); }
                    _link.SendTimeout = _link.ReceiveTimeout = Math.Max(1, timeoutMs);
                    Write(_link, topic, json);
                    if (!Read(_link, out _, out string reply)) throw new IOException("server closed the link");
                    return reply.Length > 0 ? reply : null;
                }
                catch (Exception ex)
                {
                    Fail($"request '{topic}' got no reply", ex);
                    Drop(_link);
                    _link = null;
                    return null;
                }
            }
        }
    }
}
