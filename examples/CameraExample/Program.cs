/*
 * The library's short example: with a camera (or the stand-in in stubs/) at HOST:PORT, it signs
 * in, opens a session, claims the control right, moves the camera, reads back where it went,
 * reads one image and closes the session, printing what it got.
 *   mono CameraExample.exe HOST:PORT USER PASSWORD
 */
using System;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.WVHttp;

namespace Selnevel.Examples
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: CameraExample.exe HOST:PORT USER PASSWORD");
                return 2;
            }
            var camera = new ConnectionData((ConnectionData)null)
            {
                HostName = args[0], UserName = args[1], Password = args[2], ConnectType = ConnectionData.ConnectionType.Nomal,
            };
            // One settings object for every request: the first one learns the sign-in scheme from
            // the camera's challenge and the others reuse it. Without PreAuthenticate, Mono answers
            // a Digest-only camera with Digest too.
            var settings = new RequestSettings { AuthenticMethodForCamera = RequestSettings.AuthenticMethodType.Unknown, PreAuthenticate = false };
            try
            {
                var open = new ControlSession(camera) { CameraAuthenticMethodChanged = m => Console.WriteLine("signed in with " + m) };
                var session = Wait<SessionInformation>(open, done => { open.OpenCompleted2 = done.Invoke; return open.StartOpenCameraServer(new ControlSessionParameter(), settings); });
                Console.WriteLine("session " + session.SessionID + ", video " + session.VideoStream);

                var right = new ControlRight(camera);
                Console.WriteLine("control right: " + Wait<string>(right, done => { right.ClaimCompleted = done.Invoke; return right.StartClaim(session.SessionID, settings); }));

                var move = new ControlCameraParameter { SessionID = session.SessionID, Pan = "1000", Tilt = "-500", Zoom = "3000" };
                Console.WriteLine("moved: " + new ControlCamera(camera).DoControlCameraSync(move, settings));

                var info = new CameraInformation(camera);
                Wait<CameraInformation>(info, done =>
                {
                    info.CameraInformationCompleted = done.Invoke;
                    return info.StartCameraInformation(session.SessionID, new[] { "c.1" }, CameraInformation.CameraInformationType.None, -1, settings);
                });
                foreach (var name in new[] { "c.1.pan", "c.1.tilt", "c.1.zoom" })
                    Console.WriteLine(name + " = " + info.GetLastCameraInformation(name, typeof(int), out _));

                var image = new VideoImage(camera).GetVideoImage(new VideoImageParameter { SessionID = session.SessionID }, settings);
                Console.WriteLine(image == null ? "no image" : "image: " + image.Length + " bytes, JPEG " + (image.Length > 1 && image[0] == 0xFF && image[1] == 0xD8));

                Console.WriteLine("closed: " + open.CloseCameraServer(session.SessionID, settings));
                return image == null ? 1 : 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("failed: " + e.Message);
                return 1;
            }
        }

        // Starts a background request and waits for its result; an error or silence is thrown.
        private static T Wait<T>(HttpProtocol request, Func<Action<T>, bool> start)
        {
            T result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            request.Except = e => { error = e; done.Set(); };
            if (!start(value => { result = value; done.Set(); })) throw new InvalidOperationException("request not started");
            if (!done.Wait(30000)) throw new TimeoutException("no reply within 30 s");
            if (error != null) throw error;
            return result;
        }
    }
}
