/*
 * Stand-in for a network camera (a device this machine lacks), not a rebuilt camera. It answers
 * only what the client in 001_SelnevelCommon/src/NetWork sends and reads (see shared CAMERA.md),
 * and computes every reply from the request and its own state. This file holds the public face
 * used by tests and Main, the HTTP/1.1 plumbing (GET only, keep-alive, 127.0.0.1 only) and the
 * Basic/Digest sign-in; CameraStub.Paths.cs holds the camera paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Selnevel.Stubs
{
    /// <summary>The sign-in schemes offered in WWW-Authenticate; the two-scheme forms share one header in the named order.</summary>
    public enum AuthScheme { None, Basic, Digest, BasicAndDigest, DigestAndBasic }

    public sealed partial class CameraStub : IDisposable
    {
        readonly object gate = new object();
        readonly HashSet<TcpClient> clients = new HashSet<TcpClient>();
        readonly HashSet<string> nonces = new HashSet<string>();
        readonly List<string> log = new List<string>();
        readonly int requestedPort;
        TcpListener listener;
        volatile bool running;
        DateTime startedAt = DateTime.UtcNow;
        string nextStatus;

        /// <summary>Port 0 picks a free port, readable from <see cref="Port"/> after Start. An empty user turns sign-in off.</summary>
        public CameraStub(int port, string user, string password, string folder = null)
        {
            requestedPort = port;
            User = user;
            Password = password ?? string.Empty;
            Folder = folder;
            ResetValues();
        }

        public int Port { get; private set; }
        public string User { get; }
        public string Password { get; }
        /// <summary>Folder served as plain files and listed by -wvdata-/FileList; null serves nothing.</summary>
        public string Folder { get; }
        public string Realm { get; set; } = "camera";
        /// <summary>
        /// Scheme(s) offered and accepted. Under Mono a client holding a bare NetworkCredential with
        /// PreAuthenticate on (the client's Digest path with default RequestSettings) sends Basic
        /// first and does not retry after a 401, so Digest alone needs PreAuthenticate = false there;
        /// the default offers both.
        /// </summary>
        public AuthScheme Auth { get; set; } = AuthScheme.BasicAndDigest;
        /// <summary>When set, the next 200 reply (after sign-in) carries this Livescope-Status instead of "0"; then it clears.</summary>
        public string NextLivescopeStatus { get => Volatile.Read(ref nextStatus); set => Volatile.Write(ref nextStatus, value); }
        /// <summary>Pause between info.cgi stream parts when nothing changed.</summary>
        public int StreamIntervalMs { get; set; } = 1000;
        /// <summary>Upper bound of any stream (info or video), in seconds.</summary>
        public int MaxStreamSeconds { get; set; } = 60;
        /// <summary>Move of one pan/tilt/zoom direction word (right, up, tele ...), in hundredths of a degree.</summary>
        public int DirectionStep { get; set; } = 500;
        /// <summary>Seconds a session lives without use; 0 keeps sessions until close.cgi. Reported as s.duration.</summary>
        public int SessionDuration { get; set; }
        public int TemperatureCelsius { get; set; } = 40;
        public int CameraTimeBase { get; set; } = 100;
        public int PlatformTimeBase { get; set; } = 200;

        public int FrameNumber { get { lock (gate) return frameNumber; } }
        public int PanCount { get { lock (gate) return panCount; } }
        public int TiltCount { get { lock (gate) return tiltCount; } }
        public int ZoomCount { get { lock (gate) return zoomCount; } }
        public int UnauthorizedCount { get { lock (gate) return unauthorized; } }
        /// <summary>Scheme word ("Basic" or "Digest") of the last request that signed in, null when none did.</summary>
        public string LastAuthorization { get { lock (gate) return lastAuth; } }
        public string ControlHolder { get { lock (gate) return holder; } }
        public string[] Waiting { get { lock (gate) return waiting.ToArray(); } }
        public string[] SessionIds { get { lock (gate) return sessions.Keys.ToArray(); } }
        /// <summary>Request targets in arrival order (the last 1000).</summary>
        public string[] RequestLog { get { lock (gate) return log.ToArray(); } }

        /// <summary>A camera value or stored admin setting by its info.cgi name (e.g. "c.1.pan"); null when absent.</summary>
        public string this[string key]
        {
            get { lock (gate) return values.TryGetValue(key, out var v) ? v : null; }
            set { lock (gate) { values[key] = value; version++; } }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            startedAt = DateTime.UtcNow;
            running = true;
            new Thread(AcceptLoop) { IsBackground = true, Name = "CameraStub" }.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener?.Stop(); } catch { }
            lock (clients)
            {
                foreach (var c in clients) try { c.Close(); } catch { }
                clients.Clear();
            }
        }

        public void Dispose() => Stop();

        /// <summary>mono CameraStub.exe PORT USER PASSWORD [FOLDER] [None|Basic|Digest|BasicAndDigest|DigestAndBasic]</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: CameraStub.exe PORT USER PASSWORD [FOLDER] [None|Basic|Digest|BasicAndDigest|DigestAndBasic]");
                return 2;
            }
            var stub = new CameraStub(port, args[1], args[2], args.Length > 3 && args[3] != "" ? args[3] : null);
            if (args.Length > 4) stub.Auth = (AuthScheme)Enum.Parse(typeof(AuthScheme), args[4], true);
            stub.Start();
            Console.WriteLine("camera stand-in on http://127.0.0.1:" + stub.Port + "/ (" + stub.Auth + "); Enter stops it");
            if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite); // no console: run until killed
            stub.Stop();
            return 0;
        }

        void AcceptLoop()
        {
            while (running)
            {
                TcpClient c;
                try { c = listener.AcceptTcpClient(); } catch { break; }
                lock (clients) clients.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient c)
        {
            try
            {
                c.NoDelay = true;
                var ns = c.GetStream();
                Request r;
                while (running && (r = ReadRequest(ns, c)) != null && Dispatch(r, ns)) { }
            }
            catch (Exception) { } // the client went away or sent garbage: drop the connection
            finally
            {
                lock (clients) clients.Remove(c);
                c.Close();
            }
        }

        sealed class Request
        {
            public string Method, Target, Path, Remote;
            public readonly List<KeyValuePair<string, string>> Query = new List<KeyValuePair<string, string>>();
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string this[string name] => Query.Where(q => q.Key == name).Select(q => q.Value).FirstOrDefault();
            public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
        }

        sealed class Reply
        {
            public int Code = 200;
            public string Type = "text/plain", Status;
            public byte[] Body;
            public readonly List<string> Headers = new List<string>();
            public Action<Stream> Stream; // set for replies written piece by piece until the connection closes
        }

        static string ReadLine(Stream s)
        {
            var b = new List<byte>();
            int x;
            while ((x = s.ReadByte()) >= 0 && x != '\n')
            {
                if (x != '\r') b.Add((byte)x);
                if (b.Count > 16384) throw new IOException("line too long");
            }
            return x < 0 && b.Count == 0 ? null : Encoding.ASCII.GetString(b.ToArray());
        }

        static Request ReadRequest(Stream s, TcpClient c)
        {
            string line = ReadLine(s);
            while (line == "") line = ReadLine(s);
            if (line == null) return null;
            var parts = line.Split(' ');
            if (parts.Length < 2) throw new IOException("bad request line");
            var r = new Request { Method = parts[0], Target = parts[1], Remote = ((IPEndPoint)c.Client.RemoteEndPoint).Address.ToString() };
            while (!string.IsNullOrEmpty(line = ReadLine(s)))
            {
                int i = line.IndexOf(':');
                if (i > 0) r.Headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            string target = r.Target.StartsWith("http://") ? new Uri(r.Target).PathAndQuery : r.Target;
            int q = target.IndexOf('?');
            r.Path = Uri.UnescapeDataString((q < 0 ? target : target.Substring(0, q)).TrimStart('/'));
            if (q >= 0)
                foreach (var pair in target.Substring(q + 1).Split('&').Where(p => p != ""))
                {
                    int e = pair.IndexOf('=');
                    r.Query.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(e < 0 ? pair : pair.Substring(0, e)),
                        e < 0 ? "" : Uri.UnescapeDataString(pair.Substring(e + 1))));
                }
            return r;
        }

        /// <summary>Answers one request; false closes the connection.</summary>
        bool Dispatch(Request r, Stream s)
        {
            bool keep = !"close".Equals(r.Header("Connection"), StringComparison.OrdinalIgnoreCase);
            Reply reply;
            lock (gate)
            {
                log.Add(r.Target);
                if (log.Count > 1000) log.RemoveAt(0);
            }
            if (r.Method != "GET")
            {
                reply = new Reply { Code = 405, Body = Encoding.ASCII.GetBytes("GET only\n") };
                reply.Headers.Add("Allow: GET");
                keep = false;
            }
            else if (IsCamera(r.Path) && !SignedIn(r))
            {
                reply = new Reply { Code = 401, Body = Encoding.ASCII.GetBytes("sign-in required\n") };
                lock (gate) { unauthorized++; reply.Headers.Add("WWW-Authenticate: " + Challenge()); }
            }
            else
            {
                try { reply = Handle(r); }
                catch (Exception e) { reply = new Reply { Code = 500, Body = Encoding.UTF8.GetBytes(e.Message + "\n") }; }
            }

            if (reply.Code == 200)
                reply.Headers.Add("Livescope-Status: " + (Interlocked.Exchange(ref nextStatus, null) ?? reply.Status ?? "0"));
            var head = new StringBuilder("HTTP/1.1 " + reply.Code + " " + Reason(reply.Code) + "\r\n");
            head.Append("Content-Type: " + reply.Type + "\r\n");
            if (reply.Stream == null) head.Append("Content-Length: " + (reply.Body?.Length ?? 0) + "\r\n");
            foreach (var h in reply.Headers) head.Append(h + "\r\n");
            head.Append(reply.Stream == null && keep ? "Connection: keep-alive\r\n\r\n" : "Connection: close\r\n\r\n");
            Ascii(s, head.ToString());
            if (reply.Stream != null)
            {
                reply.Stream(s);
                s.Flush();
                return false;
            }
            if (reply.Body != null) s.Write(reply.Body, 0, reply.Body.Length);
            s.Flush();
            return keep;
        }

        static bool IsCamera(string path) => path.StartsWith("-wvhttp-01-/") || path.StartsWith("-wvdata-/") || path.StartsWith("admin/");

        static string Reason(int code) => code == 200 ? "OK" : code == 304 ? "Not Modified" : code == 401 ? "Unauthorized"
            : code == 404 ? "Not Found" : code == 405 ? "Method Not Allowed" : "Error";

        static void Ascii(Stream s, string text)
        {
            var b = Encoding.ASCII.GetBytes(text);
            s.Write(b, 0, b.Length);
        }

        string Challenge()
        {
            string basic = "Basic realm=\"" + Realm + "\"";
            var n = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(n);
            string nonce = string.Concat(n.Select(x => x.ToString("x2")));
            if (nonces.Count > 4096) nonces.Clear();
            nonces.Add(nonce);
            string digest = "Digest realm=\"" + Realm + "\", nonce=\"" + nonce + "\", qop=\"auth\", algorithm=MD5";
            switch (Auth)
            {
                case AuthScheme.Basic: return basic;
                case AuthScheme.Digest: return digest;
                case AuthScheme.BasicAndDigest: return basic + ", " + digest;
                default: return digest + ", " + basic;
            }
        }

        bool SignedIn(Request r)
        {
            if (Auth == AuthScheme.None || string.IsNullOrEmpty(User)) return true;
            string h = r.Header("Authorization") ?? "";
            int sp = h.IndexOf(' ');
            string kind = sp < 0 ? h : h.Substring(0, sp), rest = sp < 0 ? "" : h.Substring(sp + 1).Trim();
            bool ok = false;
            if (kind.Equals("Basic", StringComparison.OrdinalIgnoreCase) && Auth != AuthScheme.Digest)
            {
                try { ok = Encoding.UTF8.GetString(Convert.FromBase64String(rest)) == User + ":" + Password; } catch (FormatException) { }
            }
            else if (kind.Equals("Digest", StringComparison.OrdinalIgnoreCase) && Auth != AuthScheme.Basic)
            {
                var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Regex.Matches(rest, "(\\w+)\\s*=\\s*(?:\"([^\"]*)\"|([^\\s,]*))"))
                    p[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
                string G(string k) => p.TryGetValue(k, out var v) ? v : null;
                bool known;
                lock (gate) known = nonces.Contains(G("nonce") ?? "");
                if (known && G("username") == User && G("realm") == Realm && G("uri") == r.Target && G("response") != null)
                {
                    string ha1 = Md5(User + ":" + Realm + ":" + Password), ha2 = Md5(r.Method + ":" + G("uri"));
                    string expect = G("qop") == null ? Md5(ha1 + ":" + G("nonce") + ":" + ha2)
                        : G("qop") == "auth" ? Md5(ha1 + ":" + G("nonce") + ":" + G("nc") + ":" + G("cnonce") + ":auth:" + ha2) : null;
                    ok = expect != null && expect == G("response").ToLowerInvariant();
                }
            }
            if (ok) lock (gate) lastAuth = kind.Equals("Basic", StringComparison.OrdinalIgnoreCase) ? "Basic" : "Digest";
            return ok;
        }

        static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(x => x.ToString("x2")));
        }

        static bool Int(string text, out int n) => int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out n);

        static bool Range(string text, int min, int max, out int n) => Int(text, out n) && n >= min && n <= max;
    }
}
