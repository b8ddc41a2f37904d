/*
 * Runs each camera job of Selnevel.Common against the CameraStub that CameraTestBase starts, and
 * checks both what the client reports and what the camera state in Cam holds afterwards.
 * Background jobs go through Get: the test hooks the job's completed callback to the action Get
 * passes, and Get waits for a single outcome. Synchronous calls are judged by their bool or
 * returned data. Tests that move the camera or read as a controlling session first open a session
 * with Open and take the control right with Claim. The last test resets a static field by
 * reflection because its value outlives a test.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Selnevel.Common.NetWork.WVData;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Xunit;
using Op = Selnevel.Common.NetWork.WVHttp.CameraInformation.CameraOperator;

namespace Selnevel.Tests
{
    // Each camera job of Common once, through its own classes, against the stand-in.
    public class CameraJobTests : CameraTestBase
    {
        /// <summary>
        /// Reads image or reply bytes as ASCII, so tests can search for the frame, session and
        /// video fields that the camera writes into its image data.
        /// </summary>
        private static string Text(byte[] b) => Encoding.ASCII.GetString(b);

        [Fact]
        public void AdminSetStoresSettingsInTheBackgroundAndSynchronously()
        {
            var admin = new AdminSet(Conn());
            var param = new AdminSetParameter { Pt = 1, Settings = new[] { "net.name=cam1" } };
            // Get carries one value, so the callback's two arguments are packed into a tuple. The
            // job hands back its own parameter object as the same instance.
            var (sent, reply) = Get<(AdminSetParameter, string)>(admin, done =>
            {
                admin.AdminSetCompleted = (p, text) => done((p, text));
                return admin.StartAdminSet(param, Settings());
            });
            Assert.Same(param, sent);
            // The reply text shows the stored setting written with a double equals sign.
            Assert.Contains("net.name==cam1", reply);
            // Pt = 1 is stored under the key pt beside the listed setting, so the parameter's own
            // fields and Settings both reach the camera.
            Assert.Equal(new[] { "1", "cam1" }, new[] { Cam["pt"], Cam["net.name"] });

            // A text value with a space, '&', '=' or '#' arrives whole and leaves the rest intact.
            Assert.True(admin.DoAdminSetSync(new AdminSetParameter { Tl = "a b&c=d#e", Settings = new[] { "net.name=cam2" } }, Settings()));
            Assert.Equal(("a b&c=d#e", "cam2"), (Cam["tl"], Cam["net.name"]));
        }

        [Fact]
        public void FileListListsFoldersThenFilesWithNamesHoldingSpaces()
        {
            var list = new FileList(Conn());
            // FileListCompleted takes the array itself, so done.Invoke serves as the callback.
            var files = Get<FileProperty[]>(list, done => { list.FileListCompleted = done.Invoke; return list.StartFileList("/", Settings()); });
            // The folder built by CameraTestBase holds application, my dir and a b.txt. The
            // listing puts the two folders before the file.
            Assert.Equal(new[] { "application", "my dir", "a b.txt" }, files.Select(f => f.FileName));
            Assert.Equal(new[] { true, true, false }, files.Select(f => f.IsDirectory));
            // FileSize is text. The file holds the five bytes of hello.
            Assert.Equal("5", files[2].FileSize);
            // TimeStamp is the local last-write time in an invariant-culture month day year form,
            // so the expected value is formatted the same way.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(Folder, "a b.txt")).ToString("MMM dd yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), files[2].TimeStamp);
        }

        [Fact]
        public void ControlDiagnoseReadsTemperatureTimesAndCounts()
        {
            Cam.TemperatureCelsius = 35;
            // The platform time is expected to start from PlatformTimeBase and grow by at most 100
            // before it is read, hence the range 5000 to 5100.
            Cam.PlatformTimeBase = 5000;
            var diag = new ControlDiagnose(Conn());
            var d = Get<ControlDiagnoseParameter>(diag, done => { diag.ControlDiagnoseCompleted = done.Invoke; return diag.StartControlDiagnose(Settings()); });
            Assert.Equal(35, d.TemperatureDegreeCelsius);
            Assert.InRange(d.PlatformTime, 5000, 5100);
            // CameraTime keeps running, so it is checked only against a range.
            Assert.InRange(d.CameraTime, 100, 200);
            // Nothing has panned or tilted on a fresh camera, so both counts are zero.
            Assert.Equal(new[] { 0, 0 }, new[] { d.PanCount, d.TiltCount });
        }

        [Fact]
        public void ControlRightIsClaimedQueuedAndYielded()
        {
            string first = Open(), second = Open();
            // The first session to claim gets enabled. A second one, asking while the first holds
            // the right, gets waiting.
            Assert.Equal("enabled", Claim(first));
            Assert.Equal("waiting", Claim(second));
            var right = new ControlRight(Conn());
            // YieldCompleted has no arguments, so it reports true to done. Once the first session
            // yields, the waiting one holds the right.
            Get<bool>(right, done => { right.YieldCompleted = () => done(true); return right.StartYield(first, Settings()); });
            Assert.Equal(second, Cam.ControlHolder);
        }

        [Fact]
        public void CameraInformationReadsOneReply()
        {
            var info = new CameraInformation(Conn());
            Get<CameraInformation>(info, done =>
            {
                info.CameraInformationCompleted = done.Invoke;
                // A null session id and type None ask for one reply for the two listed keys.
                return info.StartCameraInformation(null, new[] { "c.1.zoom", "c.1.pan.limit" }, CameraInformation.CameraInformationType.None, -1, Settings());
            });
            // The value is converted to the asked type. With no session given, the operator comes
            // back as Unknown.
            Assert.Equal(6000, info.GetLastCameraInformation("c.1.zoom", typeof(int), out var op));
            Assert.Equal(Op.Unknown, op);
            // Asking for int[] wraps the single value in a one-element array.
            Assert.Equal(new[] { 6000 }, info.GetLastCameraInformation("c.1.zoom", typeof(int[]), out _));
            // Asking for c.1.pan.limit also yields its min and max subkeys, read together with one
            // type per key.
            Assert.Equal(new object[] { -17000, 17000 },
                info.GetLastCameraInformationArray(new[] { "c.1.pan.limit.min", "c.1.pan.limit.max" }, new[] { typeof(int), typeof(int) }, out _));
            Assert.True(info.GetLastTimestampDouble() > 0);
        }

        // Parts arrive until Cancel; a change shows in a later part, read as held by the asking
        // session, which holds the control right.
        [Fact]
        public void CameraInformationStreamsChangesUntilCancelled()
        {
            string id = Open();
            Claim(id);
            var info = new CameraInformation(Conn());
            // A blocking collection hands each part from the callback thread to the test, as the
            // pan value and operator read at that moment.
            var pans = new BlockingCollection<Tuple<object, Op>>();
            info.CameraInformationForRawStreamCompleted = raw => pans.Add(Tuple.Create(info.GetLastCameraInformation("c.1.pan", typeof(int), out var op), op));
            // Await runs the third argument while the stream is open. Cancel sits in the finally,
            // so the stream ends even when an assertion fails, and Await still gets its Cancelled
            // outcome.
            var outcome = Await<CameraInformation>(info, done =>
                info.StartCameraInformation(id, new[] { "c.1.pan" }, CameraInformation.CameraInformationType.Stream, 30, Settings()), () =>
            {
                try
                {
                    Assert.True(pans.TryTake(out var first, 5000));
                    Assert.Equal(0, first.Item1);
                    Cam["c.1.pan"] = "1234";
                    Tuple<object, Op> part;
                    // Parts sent before the change may still show 0, so parts are taken until one
                    // shows 1234, with each wait bounded by five seconds.
                    do Assert.True(pans.TryTake(out part, 5000)); while (!Equals(part.Item1, 1234));
                    Assert.Equal(Op.Me, part.Item2);
                }
                finally { info.Cancel(); }
            });
            // Cancelling is reported through Cancelled, not as an error or a value.
            Assert.True(outcome.Cancelled);
        }

        [Fact]
        public void ControlSessionOpensWithTheAskedStreamAndCloses()
        {
            var session = new ControlSession(Conn());
            var param = new ControlSessionParameter { Priority = 5, VideoStreamInfoParam = new VideoStreamInfoParameter { StreamNumber = 2, FrameRate = 10 } };
            var s = Get<SessionInformation>(session, done => { session.OpenCompleted2 = done.Invoke; return session.StartOpenCameraServer(param, Settings()); });
            // The camera then holds exactly the new session id.
            Assert.Equal(new[] { s.SessionID }, Cam.SessionIds);
            // The asked stream 2 and frame rate 10 come back in the VideoStream text, together
            // with the camera's size of 1280x720.
            Assert.Equal(("127.0.0.1", 5, "h264:1280x720:50:10"), (s.Host, s.Priority, s.VideoStream));
            var w = s.VideoStreamInfoParam;
            // VideoStreamInfoParam is parsed from that text into type, size and frame rate, with
            // crop mode off.
            Assert.Equal((2, "h264", new Size(1280, 720), 10, VideoStreamInfoParameter.OnOff.off), (w.StreamNumber, w.ImageType, w.ImageSize, w.FrameRate, w.CropMode));

            // Closing is synchronous and removes the session from the camera.
            Assert.True(session.CloseCameraServer(s.SessionID, Settings()));
            Assert.Empty(Cam.SessionIds);
        }

        [Fact]
        public void ChangeSessionSetsPriorityAndVideo()
        {
            string id = Open();
            var change = new ChangeSession(Conn());
            // A VideoType with only its size set goes out as jpg at 320x240, and the frame rate is
            // left at 30.
            var param = new ControlSessionParameter { SessionID = id, Priority = 3, VidType = new VideoType { Width = 320, Height = 240 } };
            var s = Get<SessionInformation>(change, done => { change.ChangeSessionCompleted = done.Invoke; return change.StartChangeSession(param, Settings()); });
            Assert.Equal((3, "jpg:320x240:50:30", new Size(320, 240)), (s.Priority, s.VideoStream, s.VideoStreamInfoParam.ImageSize));
        }

        [Fact]
        public void VideoImageReadsOneFrameInTheBackgroundAndSynchronously()
        {
            string id = Open();
            var image = new VideoImage(Conn());
            var param = new VideoImageParameter { SessionID = id, VidType = new VideoType { Width = 160, Height = 120 }, Pan = "500" };
            // The callback gives the frame serial number and the JPEG bytes, packed into one tuple
            // for Get.
            var (serial, jpeg) = Get<(int, byte[])>(image, done =>
            {
                image.VideoImageCompleted = (n, b) => done((n, b));
                return image.StartVideoImage(param, Settings());
            });
            Assert.Equal(Cam.FrameNumber, serial);
            Assert.True(IsJpeg(jpeg));
            // The image text echoes what the camera received: frame, session, video type, stream
            // w=1 and the pan.
            Assert.Contains("frame=" + serial + " s=" + id + " v=jpg:160x120:50:30 w=1 pan=500", Text(jpeg));

            // GetVideoImage is the synchronous form. The same parameter gets the next frame, with
            // the serial raised by one.
            var again = image.GetVideoImage(param, Settings());
            Assert.True(IsJpeg(again));
            Assert.Contains("frame=" + (serial + 1) + " ", Text(again));

            // A stream number left unset is not sent, so the session's stream 2 is shown.
            string second = Open(new ControlSessionParameter { VideoStreamInfoParam = new VideoStreamInfoParameter { StreamNumber = 2 } });
            var unset = new VideoImageParameter { SessionID = second, VideoStreamInfoParam = new VideoStreamInfoParameter() };
            Assert.Contains(" w=2 ", Text(image.GetVideoImage(unset, Settings())));
        }

        [Fact]
        public void VideoStreamHandsOverEachJpegFrameUntilTheStreamEnds()
        {
            var video = new VideoStream(Conn());
            var frames = new ConcurrentQueue<byte[]>();
            video.ImageCompleted = frames.Enqueue;
            // Ten frames per second for one second should give exactly ten frames before the
            // stream ends.
            var param = new VideoStreamParameter { VidType = new VideoType { Width = 64, Height = 48, FrameRate = 10 }, Duration = 1 };
            // VideoStreamCompleted fires when the stream ends of itself after Duration, not on
            // cancel.
            Get<bool>(video, done => { video.VideoStreamCompleted = () => done(true); return video.StartVideoStream(param, Settings()); });
            Assert.Equal(10, frames.Count);
            Assert.All(frames, f => Assert.True(IsJpeg(f)));
            Assert.Contains("v=jpg:64x48:50:10", Text(frames.First()));
        }

        [Fact]
        public void PanoramaImageReadsTheAskedPanorama()
        {
            string id = Open();
            var panorama = new PanoramaImage(Conn());
            var param = new PanoramaImageParameter { SessionID = id, PanoramaNumber = 2, IsRandomSequence = true };
            var jpeg = Get<byte[]>(panorama, done => { panorama.PanoramaImageCompleted = done.Invoke; return panorama.StartPanoramaImage(param, Settings()); });
            Assert.True(IsJpeg(jpeg));
            // The image text echoes the asked panorama number and a seq field for the random
            // sequence.
            Assert.Contains("panorama=2 seq=", Text(jpeg));
        }

        // Moves in the background (reading back where the camera went), then by a direction word
        // synchronously, then saves the camera's state in day/night slot 2.
        [Fact]
        public void ControlCameraMovesInTheBackgroundSynchronouslyAndSavesDayNight()
        {
            string id = Open();
            Claim(id);
            var control = new ControlCamera(Conn());
            // Tilt -20000 lies beyond the camera's range and comes back as -9000, while pan and
            // zoom come back as asked.
            var move = new ControlCameraParameter { SessionID = id, Pan = "1000", Tilt = "-20000", Zoom = "3000", WhiteBlance = ControlCameraParameter.WhiteBalanceMode.manual };
            var r = Get<ControlCameraParameter>(control, done => { control.ControlCameraCompleted = done.Invoke; return control.StartControlCamera(move, Settings()); });
            Assert.Equal((1, 1, 1000, -9000, 3000, ControlCameraParameter.WhiteBalanceMode.manual),
                (r.ChangeCameraNumber, r.CameraNumber, r.ResultPan, r.ResultTilt, r.ResultZoom, r.WhiteBlance));

            // The direction word right moves pan by one step, from 1000 to 1500.
            Assert.True(control.DoControlCameraSync(new ControlCameraParameter { SessionID = id, Pan = "right" }, Settings()));
            Assert.Equal("1500", Cam["c.1.pan"]);

            // A day/night parameter goes through the same StartControlCamera but reports through
            // OperateDayNightCameraControlCompleted.
            var save = new OperateDayNightCameraControlParameter { SessionID = id, ParamNum = 2, Command = OperateDayNightCameraControlParameter.CommandList.save1 };
            var dn = Get<OperateDayNightCameraControlParameter>(control, done =>
            {
                control.OperateDayNightCameraControlCompleted = done.Invoke;
                return control.StartControlCamera(save, Settings());
            });
            // The saved state is the current one: pan 1500 after the step, tilt still -9000,
            // manual white balance, and a red gain of 100.
            Assert.Equal((2, OperateDayNightCameraControlParameter.CommandList.save1, 1500, -9000, ControlCameraParameter.WhiteBalanceMode.manual, 100),
                (dn.ParamNum, dn.Command, dn.ResultPan, dn.ResultTilt, dn.WhiteBlance, dn.WhiteBlanceRGain));
        }

        [Fact]
        public void FileDownloaderFetchesAFileAndGivesNullForAMissingOne()
        {
            var downloader = new FileDownloader(Conn());
            // A present file comes back as its bytes, and a missing one gives null rather than an
            // exception.
            Assert.Equal(DecoderBytes, downloader.DownloadFile("application/H264DecLib.dll"));
            Assert.Null(downloader.DownloadFile("application/none.dll"));
        }

        // The stand-in's file is not the real decoder, whose checksum the downloader checks; a file
        // that cannot be saved (its name taken by a folder) is another error. Under Mono the
        // download folder is CommonApplicationData + "\\Selnevel\\" (test.sh's MONO_IOMAP maps the "\\").
        [Fact]
        public void H264DecDownloaderRejectsAFileThatIsNotTheDecoderOrCannotBeSaved()
        {
            // Builds the path the same way the downloader does, so the test checks and cleans up
            // the same file.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Selnevel\", dll = folder + "H264DecLib.dll";
            // Remembers whether the folder already existed, so cleanup removes only a folder this
            // test made.
            bool hadFolder = Directory.Exists(folder);
            var decoder = new H264DecDownloader();
            var results = new BlockingCollection<H264DecDownloader.DownloadResult>();
            decoder.DownloadCompleted = results.Add;
            // Starts a download and waits up to eight seconds for the one result that
            // DownloadCompleted reports.
            H264DecDownloader.DownloadResult Download()
            {
                Assert.True(decoder.StartDownloadH264Decoder(Conn()));
                Assert.True(results.TryTake(out var r, 8000), "no download result");
                return r;
            }
            // Starts with no downloaded decoder, so a file left by an earlier run cannot change
            // the result.
            decoder.DeleteH264Decoder();
            try
            {
                Assert.Equal(H264DecDownloader.DownloadResult.DifferentFile, Download());
                // The rejected file is still written, but IsDownloadedH264Decoder does not accept
                // it.
                Assert.Equal(DecoderBytes, File.ReadAllBytes(dll));
                Assert.False(decoder.IsDownloadedH264Decoder());

                decoder.DeleteH264Decoder();
                Directory.CreateDirectory(dll);
                Assert.Equal(H264DecDownloader.DownloadResult.OtherError, Download());
            }
            finally
            {
                // Removes the folder that took the file's name, then the file, then the download
                // folder if this test made it.
                if (Directory.Exists(dll)) Directory.Delete(dll);
                decoder.DeleteH264Decoder();
                if (!hadFolder && Directory.Exists(folder)) Directory.Delete(folder);
            }
        }

        // The stream whose crop is on is the digital PTZ stream, not the last one counted.
        [Fact]
        public void DigitalPtzStreamIsTheCroppedStreamOfTheCameraReply()
        {
            // The camera reports three streams, with crop on only for stream 2.
            Cam["w.count"] = "3";
            Cam["w.2.crop"] = "on";
            var info = new CameraInformation(Conn());
            Get<CameraInformation>(info, done =>
            {
                info.CameraInformationCompleted = done.Invoke;
                return info.StartCameraInformation(null, new[] { "w" }, CameraInformation.CameraInformationType.None, -1, Settings());
            });
            // dptzStreamNum is private and static, so it is reached by reflection only to reset it
            // afterwards.
            var chosen = typeof(DigitaiPTZStreamParameter).GetField("dptzStreamNum", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // Each {0} in the templates is filled with the chosen stream number.
                Assert.Equal(new[] { "w.2.pan", "w.2.crop" }, DigitaiPTZStreamParameter.GetCameraInfoParameterList(info, new[] { "w.{0}.pan", "w.{0}.crop" }));
                Assert.Equal(2, DigitaiPTZStreamParameter.DptzStreamNum);
            }
            finally { chosen.SetValue(null, int.MinValue); } // the choice is kept process-wide; put "no reply yet" back
        }
    }
}
