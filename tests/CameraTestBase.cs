using System;
using System.IO;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Stubs;
using Xunit;

namespace Selnevel.Tests
{
    // Each test gets its own camera stand-in on a free 127.0.0.1 port, serving a small folder.
    // Streams are kept short so that no request can outlive a test by more than a few seconds.
    public abstract class CameraTestBase : IDisposable
    {
        protected const string User = "admin", Pass = "secret";
        protected static readonly byte[] DecoderBytes = { 0x4d, 0x5a, 1, 2, 3 };
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N"));
        protected readonly CameraStub Cam;

        protected CameraTestBase()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "application"));
            Directory.CreateDirectory(Path.Combine(Folder, "my dir"));
            File.WriteAllBytes(Path.Combine(Folder, "application", "H264DecLib.dll"), DecoderBytes);
            File.WriteAllText(Path.Combine(Folder, "a b.txt"), "hello");
            Cam = new CameraStub(0, User, Pass, Folder) { StreamIntervalMs = 50, MaxStreamSeconds = 3 };
            Cam.Start();
        }

        public void Dispose()
        {
            Cam.Dispose();
            Directory.Delete(Folder, true);
        }

        protected ConnectionData Conn(string password = Pass) => new ConnectionData((ConnectionData)null)
        {
            HostName = "127.0.0.1:" + Cam.Port, UserName = User, Password = password, ConnectType = ConnectionData.ConnectionType.Nomal,
        };

        // As a program first signs in: the scheme is learned from the camera's challenge.
        protected static RequestSettings Settings() => new RequestSettings { AuthenticMethodForCamera = RequestSettings.AuthenticMethodType.Unknown };

        protected sealed class Outcome<T>
        {
            public T Value;
            public Exception Error;
            public bool Cancelled;
        }

        // Starts a background call (start hooks the completed callback to the given action) and
        // waits, bounded, for the one outcome it reports: a value, Except or Cancelled.
        protected static Outcome<T> Await<T>(HttpProtocol client, Func<Action<T>, bool> start, Action whileRunning = null)
        {
            var outcome = new Outcome<T>();
            var done = new ManualResetEventSlim();
            client.Except = e => { outcome.Error = e; done.Set(); };
            client.Cancelled = () => { outcome.Cancelled = true; done.Set(); };
            Assert.True(start(v => { outcome.Value = v; done.Set(); }), "the call did not start");
            whileRunning?.Invoke();
            Assert.True(done.Wait(8000), "no outcome reported");
            return outcome;
        }

        protected static T Get<T>(HttpProtocol client, Func<Action<T>, bool> start)
        {
            var outcome = Await(client, start);
            Assert.Null(outcome.Error);
            Assert.False(outcome.Cancelled);
            return outcome.Value;
        }

        protected string Open(ControlSessionParameter param = null)
        {
            var session = new ControlSession(Conn());
            return Get<SessionInformation>(session, done =>
            {
                session.OpenCompleted2 = done.Invoke;
                return session.StartOpenCameraServer(param ?? new ControlSessionParameter(), Settings());
            }).SessionID;
        }

        protected string Claim(string sessionId)
        {
            var right = new ControlRight(Conn());
            return Get<string>(right, done => { right.ClaimCompleted = done.Invoke; return right.StartClaim(sessionId, Settings()); });
        }

        protected static bool IsJpeg(byte[] b) => b != null && b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8 && b[b.Length - 2] == 0xFF && b[b.Length - 1] == 0xD9;
    }
}
