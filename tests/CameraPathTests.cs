using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Stubs;
using Xunit;
using Method = Selnevel.Common.NetWork.RequestSettings.AuthenticMethodType;

namespace Selnevel.Tests
{
    // The paths every camera job rests on: sign-in, the camera's error status, one request at a
    // time, cancelling, and the mended slips of the client.
    public class CameraPathTests : CameraTestBase
    {
        // Signs in through a synchronous call and gives the schemes the client reported learning.
        private Method[] SignIn(RequestSettings settings, bool expectSuccess = true)
        {
            var learned = new List<Method>();
            var admin = new AdminSet(Conn()) { CameraAuthenticMethodChanged = learned.Add };
            Assert.Equal(expectSuccess, admin.DoAdminSetSync(new AdminSetParameter { Settings = new[] { "a=1" } }, settings));
            return learned.ToArray();
        }

        // Under Mono a bare credential (the client's Digest form) goes out as Basic unless
        // PreAuthenticate is off, so the Digest-only camera is asked without it.
        [Theory]
        [InlineData(AuthScheme.Basic, Method.Basic)]
        [InlineData(AuthScheme.Digest, Method.Digest)]
        public void SignInSchemeIsLearnedFromTheChallengeAndUsed(AuthScheme offered, Method expected)
        {
            Cam.Auth = offered;
            var settings = Settings();
            settings.PreAuthenticate = false;
            Assert.Equal(new[] { expected }, SignIn(settings));
            Assert.Equal(expected, settings.AuthenticMethodForCamera);
            Assert.Equal(expected.ToString(), Cam.LastAuthorization);
            Assert.Equal("1", Cam["a"]);
        }

        // "Basic realm=.., Digest realm=.." in one header: Digest must win. Mono hands the header
        // over as sent, with ", " between the schemes, so an untrimmed split fails this test.
        [Fact]
        public void DigestWinsWhenTheChallengeOffersBasicFirst()
        {
            Cam.Auth = AuthScheme.BasicAndDigest;
            Assert.Equal(new[] { Method.Digest }, SignIn(Settings()));
        }

        [Fact]
        public void WrongPasswordReachesExcept()
        {
            var learned = new List<Method>();
            var diag = new ControlDiagnose(Conn("wrong")) { CameraAuthenticMethodChanged = learned.Add };
            var outcome = Await<ControlDiagnoseParameter>(diag, done => diag.StartControlDiagnose(Settings()));
            var e = Assert.IsType<WebException>(outcome.Error);
            Assert.Equal(WebExceptionStatus.ProtocolError, e.Status);
            Assert.Contains("401", e.Message);
            Assert.Single(learned);
            Assert.Null(Cam.LastAuthorization);
        }

        // A 200 reply carrying a non-zero Livescope-Status is an error: Except in the background,
        // false from a synchronous call (here control.cgi without the control right).
        [Fact]
        public void NonZeroLivescopeStatusIsAnError()
        {
            Cam.NextLivescopeStatus = "7";
            var diag = new ControlDiagnose(Conn());
            var outcome = Await<ControlDiagnoseParameter>(diag, done => { diag.ControlDiagnoseCompleted = done.Invoke; return diag.StartControlDiagnose(Settings()); });
            Assert.Contains("Livescope-Status:7", Assert.IsType<WebException>(outcome.Error).Message);

            var move = new ControlCameraParameter { SessionID = Open(), Pan = "100" };
            Assert.False(new ControlCamera(Conn()).DoControlCameraSync(move, Settings()));
            Assert.Equal("0", Cam["c.1.pan"]);
        }

        [Fact]
        public void RunningRequestRefusesASecondStartAndCancelIsReportedAsCancelled()
        {
            var video = new VideoStream(Conn());
            var frames = new BlockingCollection<byte[]>();
            video.ImageCompleted = frames.Add;
            var param = new VideoStreamParameter { VidType = new VideoType { FrameRate = 10 }, Duration = 3 };
            var outcome = Await<bool>(video, done => { video.VideoStreamCompleted = () => done(true); return video.StartVideoStream(param, Settings()); }, () =>
            {
                try
                {
                    Assert.False(video.StartVideoStream(param, Settings()));
                    Assert.True(frames.TryTake(out _, 5000));
                }
                finally { video.Cancel(); }
            });
            Assert.True(outcome.Cancelled);
            Assert.InRange(frames.Count, 0, 10);
        }

        // Frames of a non-multipart stream come whole, with their 4-byte big-endian length. Such a
        // stream has no closing mark, so its end is reported as a read error.
        [Fact]
        public void H264StreamFramesKeepTheirLengthPrefix()
        {
            var video = new VideoStream(Conn());
            var frames = new ConcurrentQueue<byte[]>();
            video.h264Completed = frames.Enqueue;
            var param = new VideoStreamParameter { VidType = new VideoType { Type = VideoType.RecvVideoType.h264, FrameRate = 5 }, Duration = 1 };
            var outcome = Await<bool>(video, done => { video.VideoStreamCompleted = () => done(true); return video.StartVideoStream(param, Settings()); });
            Assert.Contains("video.cgi read error", outcome.Error?.Message);
            Assert.Equal(5, frames.Count);
            Assert.All(frames, f => Assert.Equal(f.Length, f[0] << 24 | f[1] << 16 | f[2] << 8 | f[3]));
            frames.TryPeek(out var first);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65 }, new[] { first[4], first[5], first[6], first[7], first[8] });
        }

        // A reply line of one character keeps its text.
        [Fact]
        public void ReadLineKeepsAOneCharacterLine()
        {
            File.WriteAllText(Path.Combine(Folder, "lines.txt"), "a\nbc\n");
            Assert.Equal(new[] { "a", "bc" }, new LineReader(Conn()).Lines("lines.txt", 2));
        }

        private sealed class LineReader : HttpProtocol
        {
            public LineReader(ConnectionData connection) : base(connection) { }

            public string[] Lines(string path, int count)
            {
                try { return Connect(path, new RequestSettings()) ? Enumerable.Range(0, count).Select(_ => ReadLine()).ToArray() : null; }
                finally { Disconnect(); }
            }
        }

        // The o.N key of a control.cgi reply fills the output device's number and state.
        [Fact]
        public void ControlCameraReadsTheOutputKey()
        {
            string id = Open();
            Claim(id);
            var control = new ControlCamera(Conn());
            var param = new ControlCameraParameter { SessionID = id, OutputDeviceNumber = 1, OutputDeviceControl = ControlCameraParameter.OnOff.on };
            var r = Get<ControlCameraParameter>(control, done => { control.ControlCameraCompleted = done.Invoke; return control.StartControlCamera(param, Settings()); });
            Assert.Equal((1, ControlCameraParameter.OnOff.on), (r.OutputDeviceNumber, r.OutputDeviceControl));
            Assert.Equal("on", Cam["o.1"]);
        }
    }
}
