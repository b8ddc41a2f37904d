/*
 * Stand-in for a network camera (a device this machine lacks), not a rebuilt camera: the paths
 * the client in 001_SelnevelCommon/src/NetWork asks for, answered from the stand-in's own state
 * (sessions, control right, camera values and limits, stored admin settings, counters). Text
 * bodies are "key==value" lines ended by "\n" alone. Errors the client must see as errors come as
 * a 200 with a non-zero Livescope-Status: 1 = bad value, 2 = unknown session, 3 = no control
 * right (codes of this stand-in only).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Selnevel.Stubs
{
    public sealed partial class CameraStub
    {
        const string BadValue = "1", NoSession = "2", NoControl = "3", Multipart = "multipart/x-mixed-replace;boundary=boundary";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        const string Defaults = "c.1.pan=0 c.1.tilt=0 c.1.zoom=6000 c.1.pan.limit.min=-17000 c.1.pan.limit.max=17000 "
            + "c.1.tilt.limit.min=-9000 c.1.tilt.limit.max=1000 c.1.zoom.limit.min=100 c.1.zoom.limit.max=6000 c.1.zoom.d=300 "
            + "c.1.exp=auto c.1.ae.autoss=1 c.1.ae.shutter=250 c.1.ae.brightness=0 c.1.ae.photometry=center "
            + "c.1.me.shutter=250 c.1.me.iris=40 c.1.me.gain=0 c.1.wb=auto c.1.wb.value=100-100 c.1.shade=off "
            + "c.1.shade.param=0 c.1.focus=auto c.1.focus.value=0 c.1.dn=off c.1.dn.mode=auto1 c.1.is=off c.1.nr=8 "
            + "c.1.ac=8 c.1.saturation=8 c.1.view.restriction=off o.1=off o.2=off w.count=2 w.1.type=jpg "
            + "w.1.size=640x480 w.1.quality=50 w.1.frate=30 w.1.crop=off w.1.crop.area=640x480 w.2.type=h264 "
            + "w.2.size=1280x720 w.2.quality=50 w.2.frate=30 w.2.crop=off w.2.crop.area=1280x720";

        // Names a day/night slot keeps, as suffixes of both c.1.* and daynight.N.*.
        static readonly string[] SlotNames = ("exp ae.autoss ae.brightness ae.photometry me.shutter me.iris me.gain dn dn.mode "
            + "wb wb.value is nr ac saturation shade shade.param focus focus.value zoom pan tilt").Split(' ');

        static readonly Dictionary<string, string[]> Choices = new Dictionary<string, string[]>
        {
            ["exp"] = "auto flickerfree tv manual".Split(' '),
            ["ae.photometry"] = "center average spot".Split(' '),
            ["wb"] = "auto manual fluorescent_l fluorescent_h fluorescent_w sodium halogen mercury one_shot".Split(' '),
            ["shade"] = "auto on off".Split(' '),
            ["focus"] = "auto manual infinity one_shot stop near far".Split(' '),
            ["dn"] = new[] { "on", "off" }, ["view.restriction"] = new[] { "on", "off" }, ["o"] = new[] { "on", "off" },
            ["dn.mode"] = new[] { "manual", "auto1" },
        };

        // Direction words per axis: the first moves up by DirectionStep, the second down, "stop" stays.
        static readonly Dictionary<string, string[]> Directions = new Dictionary<string, string[]>
        {
            ["pan"] = new[] { "right", "left", "stop" }, ["tilt"] = new[] { "up", "down", "stop" }, ["zoom"] = new[] { "wide", "tele", "stop" },
        };

        sealed class Session
        {
            public string Id, Origin, V;
            public int Priority, W = 1;
            public readonly Dictionary<int, int> Frates = new Dictionary<int, int>();
            public DateTime Used = DateTime.UtcNow;
        }

        sealed class Video
        {
            public string Type = "jpg";
            public int N = 1, W = 640, H = 480, Q = 50, F = 30;
            public override string ToString() => Type + ":" + W + "x" + H + ":" + Q + ":" + F;
        }

        Dictionary<string, string> values = new Dictionary<string, string>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly List<string> waiting = new List<string>();
        readonly Dictionary<int, Dictionary<string, string>> slots = new Dictionary<int, Dictionary<string, string>>();
        readonly Dictionary<string, KeyValuePair<int, byte[]>> imageCache = new Dictionary<string, KeyValuePair<int, byte[]>>();
        string holder, lastAuth;
        long version;
        int frameNumber, panCount, tiltCount, zoomCount, unauthorized, nextId;

        /// <summary>Puts every camera value back to its default and drops stored admin settings.</summary>
        public void ResetValues()
        {
            lock (gate)
            {
                values = (Defaults + " " + PresetDefaults).Split(' ').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
                version++;
            }
        }

        Reply Handle(Request r)
        {
            if (!IsCamera(r.Path)) return ServeFile(r);
            lock (gate)
            {
                Expire();
                switch (r.Path)
                {
                    case "-wvhttp-01-/open.cgi": return Open(r);
                    case "-wvhttp-01-/session.cgi": return ChangeSession(r);
                    case "-wvhttp-01-/close.cgi": return Close(r);
                    case "-wvhttp-01-/claim.cgi": return Claim(r);
                    case "-wvhttp-01-/yield.cgi": return YieldControl(r);
                    case "-wvhttp-01-/control.cgi": return Control(r);
                    case "-wvhttp-01-/info.cgi": return Info(r);
                    case "-wvhttp-01-/diagnose.cgi": return Diagnose();
                    case "-wvhttp-01-/image.cgi": return Image(r);
                    case "-wvhttp-01-/panorama.cgi": return Panorama(r);
                    case "-wvhttp-01-/video.cgi": return VideoCgi(r);
                    case "-wvdata-/FileList": return FileList(r);
                    case "admin/-set-": return AdminSet(r);
                    default: return NotFound();
                }
            }
        }

        static Reply Text(string text) => new Reply { Body = Encoding.UTF8.GetBytes(text) };
        static Reply Fail(string status, string message) => new Reply { Status = status, Body = Encoding.UTF8.GetBytes(message + "\n") };
        static Reply NotFound() => new Reply { Code = 404, Body = Encoding.ASCII.GetBytes("not found\n") };

        static string Lines(string sep, params object[] keyValues)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < keyValues.Length; i += 2) sb.Append(keyValues[i]).Append(sep).Append(Convert.ToString(keyValues[i + 1], Inv)).Append('\n');
            return sb.ToString();
        }

        string Val(string key) => values.TryGetValue(key, out var v) ? v : "";
        int StreamCount => Int(Val("w.count"), out var n) ? n : 1;
        long Now => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
        string ControlState(Session s) => s == null ? "disabled" : s.Id == holder ? "enabled" : waiting.Contains(s.Id) ? "waiting" : "disabled";

        // Finds the session named by s=: none named gives s = null, an unknown one an error reply.
        Reply Find(Request r, out Session s)
        {
            s = null;
            string id = r["s"];
            if (string.IsNullOrEmpty(id)) return null;
            if (!sessions.TryGetValue(id, out s)) return Fail(NoSession, "no session " + id);
            s.Used = DateTime.UtcNow;
            return null;
        }

        void Expire()
        {
            if (SessionDuration <= 0) return;
            foreach (var s in sessions.Values.Where(x => (DateTime.UtcNow - x.Used).TotalSeconds > SessionDuration).ToList()) Drop(s.Id);
        }

        void Drop(string id)
        {
            sessions.Remove(id);
            Release(id);
            version++;
        }

        // Gives up the control right or a place in the queue; the first waiting session gets the right.
        void Release(string id)
        {
            if (holder == id)
            {
                holder = waiting.FirstOrDefault();
                if (holder != null) waiting.RemoveAt(0);
            }
            else waiting.Remove(id);
        }

        Reply Open(Request r)
        {
            var s = new Session { Id = (++nextId * 7919 + 100000).ToString("x8"), Origin = r.Remote };
            var err = Configure(s, r);
            if (err != null) return err;
            sessions[s.Id] = s;
            version++;
            return Text(SessionText(s));
        }

        Reply ChangeSession(Request r)
        {
            var err = Find(r, out var s) ?? (s == null ? Fail(NoSession, "s is required") : null) ?? Configure(s, r);
            if (err != null) return err;
            version++;
            return Text(SessionText(s));
        }

        Reply Close(Request r)
        {
            var err = Find(r, out var s) ?? (s == null ? Fail(NoSession, "s is required") : null);
            if (err != null) return err;
            Drop(s.Id);
            return Text(Lines("==", "s", s.Id));
        }

        // Applies priority=, w=, w.N.frate= and v= to a session, all or nothing.
        Reply Configure(Session s, Request r)
        {
            int p = s.Priority, w = s.W, f = 0;
            if (r["priority"] != null && !Range(r["priority"], 0, int.MaxValue, out p)) return Fail(BadValue, "bad priority");
            if (r["w"] != null && !Range(r["w"], 1, StreamCount, out w)) return Fail(BadValue, "bad w");
            string frate = r["w." + w + ".frate"], v = r["v"];
            if (frate != null && !Range(frate, 1, 30, out f)) return Fail(BadValue, "bad frame rate");
            if (v != null && !Overlay(new Video(), v)) return Fail(BadValue, "bad v");
            s.Priority = p;
            s.W = w;
            if (frate != null) s.Frates[w] = f;
            if (v != null) s.V = v;
            return null;
        }

        string SessionText(Session s)
        {
            var v = Resolve(s, null);
            string w = "w." + v.N + ".";
            return Lines("==", "s", s.Id, "s.origin", s.Origin, "s.duration", SessionDuration, "s.priority", s.Priority, "v", v,
                "w", v.N, w + "type", v.Type, w + "size", v.W + "x" + v.H, w + "quality", v.Q, w + "frate", v.F,
                w + "crop", Val(w + "crop"), w + "crop.area", Val(w + "crop.area"));
        }

        // The video a request gets: stream N's settings, then the session's v and frame rate, then
        // the request's; null when the request's values are not valid.
        Video Resolve(Session s, Request r)
        {
            int n = s?.W ?? 1;
            if (r?["w"] != null && !Range(r["w"], 1, StreamCount, out n)) return null;
            var v = new Video { N = n };
            string w = "w." + n + ".";
            Overlay(v, Val(w + "type") + ":" + Val(w + "size") + ":" + Val(w + "quality") + ":" + Val(w + "frate"));
            if (s?.V != null) Overlay(v, s.V);
            if (s != null && s.Frates.TryGetValue(n, out var f)) v.F = f;
            if (r?["v"] != null && !Overlay(v, r["v"])) return null;
            string frate = r?[w + "frate"];
            return frate == null || Range(frate, 1, 30, out v.F) ? v : null;
        }

        // Overlays "type:WxH:Q:F" (any part may be empty or missing) on v; false when a part is not valid.
        static bool Overlay(Video v, string spec)
        {
            var p = spec.Split(':');
            if (p.Length > 4 || p[0] != "" && p[0] != "jpg" && p[0] != "h264") return false;
            if (p[0] != "") v.Type = p[0];
            var size = p.Length > 1 ? p[1].Split('x') : new string[0];
            return size.Length <= 2
                && (size.Length < 1 || size[0] == "" || Range(size[0], 1, 4096, out v.W))
                && (size.Length < 2 || size[1] == "" || Range(size[1], 1, 4096, out v.H))
                && (p.Length < 3 || p[2] == "" || Range(p[2], 1, 100, out v.Q))
                && (p.Length < 4 || p[3] == "" || Range(p[3], 1, 30, out v.F));
        }

        Reply Claim(Request r)
        {
            if (Find(r, out var s) != null || s == null) return Text(Lines("==", "s.control", "disabled"));
            if (holder == null || holder == s.Id)
            {
                holder = s.Id;
                waiting.Remove(s.Id);
            }
            else if (!waiting.Contains(s.Id)) waiting.Add(s.Id);
            version++;
            return Text(holder == s.Id ? Lines("==", "s.control", "enabled")
                : Lines("==", "s.control", "waiting", "s.control.queue", waiting.IndexOf(s.Id) + 1));
        }

        Reply YieldControl(Request r)
        {
            if (Find(r, out var s) == null && s != null)
            {
                Release(s.Id);
                version++;
            }
            return Text(Lines("==", "s.control", ControlState(s)));
        }

        Reply Control(Request r)
        {
            var err = Find(r, out var s);
            if (err != null) return err;
            if (s == null || s.Id != holder) return Fail(NoControl, "control right not held");
            var work = new Dictionary<string, string>(values);
            var changed = new List<string>();
            var lines = new StringBuilder();
            bool camera = !r.Query.Any(q => q.Key.StartsWith("daynight.")) || r.Query.Any(q => q.Key != "s" && !q.Key.StartsWith("daynight."));
            int priority = s.Priority;
            foreach (var q in r.Query)
            {
                string name = q.Key, val = q.Value;
                if (name == "s") continue;
                if (name == "c")
                {
                    if (val != "1") return Fail(BadValue, "no camera " + val);
                }
                else if (name == "s.priority")
                {
                    if (!Range(val, 0, int.MaxValue, out priority)) return Fail(BadValue, "bad s.priority");
                    lines.Append(Lines("==", name, priority));
                }
                else if (name.StartsWith("daynight."))
                {
                    if (!Range(name.Substring(9), 1, 99, out int n)) return Fail(BadValue, "bad " + name);
                    string text = DayNight(n, val, work, changed);
                    if (text == null) return Fail(BadValue, "bad " + name);
                    lines.Append(text);
                }
                else
                {
                    string key = name.StartsWith("o.") || name.StartsWith("w.") || name.StartsWith("r.") ? name : "c.1." + name;
                    string nv = NewValue(name, val, key, work);
                    if (nv == null) return Fail(BadValue, "bad " + name);
                    work[key] = nv;
                    changed.Add(key);
                    lines.Append(Lines("==", key, nv));
                }
            }
            foreach (var key in changed.Distinct())
            {
                string old = Val(key);
                if (old == work[key]) continue;
                if (key == "c.1.pan") panCount++;
                else if (key == "c.1.tilt") tiltCount++;
                else if (key == "c.1.zoom") zoomCount++;
            }
            values = work;
            s.Priority = priority;
            version++;
            return Text((camera ? "c==1\n" : "") + lines);
        }

        // The value a control.cgi parameter leaves under key, computed against work; null when not valid.
        string NewValue(string name, string val, string key, Dictionary<string, string> work)
        {
            var m = Regex.Match(name, @"^(?:w\.\d+\.)?(pan|tilt|zoom)$");
            if (m.Success)
            {
                string axis = m.Groups[1].Value;
                int Get(string k, int fallback) => work.TryGetValue(k, out var t) && Int(t, out var x) ? x : fallback;
                int dir = Array.IndexOf(Directions[axis], val.ToLowerInvariant()), n;
                if (dir >= 0) n = Get(key, 0) + (dir == 0 ? DirectionStep : dir == 1 ? -DirectionStep : 0);
                else if (!Int(val, out n)) return null;
                n = Math.Max(Get("c.1." + axis + ".limit.min", int.MinValue), Math.Min(Get("c.1." + axis + ".limit.max", int.MaxValue), n));
                return n.ToString(Inv);
            }
            if (Choices.TryGetValue(name.StartsWith("o.") ? "o" : name, out var list))
                return list.FirstOrDefault(x => x.Equals(val, StringComparison.OrdinalIgnoreCase));
            if (name == "wb.value") return Regex.IsMatch(val, @"^\d+-\d+$") ? val : null;
            if (name.Contains(".mode.")) return val == "" ? null : val;
            return Int(val, out var i) ? i.ToString(Inv) : null;
        }

        // daynight.N=save1|save2|show|clear|apply on slot N: save2 leaves out pan, tilt and zoom.
        string DayNight(int n, string command, Dictionary<string, string> work, List<string> changed)
        {
            slots.TryGetValue(n, out var slot);
            switch (command)
            {
                case "save1":
                case "save2":
                    slot = SlotNames.Where(x => (command == "save1" || !Directions.ContainsKey(x)) && work.ContainsKey("c.1." + x))
                        .ToDictionary(x => x, x => work["c.1." + x]);
                    slots[n] = slot;
                    break;
                case "clear":
                    slots.Remove(n);
                    slot = null;
                    break;
                case "apply":
                    foreach (var kv in slot ?? new Dictionary<string, string>())
                    {
                        work["c.1." + kv.Key] = kv.Value;
                        changed.Add("c.1." + kv.Key);
                    }
                    break;
                case "show":
                    break;
                default:
                    return null;
            }
            string p = "daynight." + n;
            return Lines("==", p, command) + string.Concat((slot ?? new Dictionary<string, string>()).Select(kv => Lines("==", p + "." + kv.Key, kv.Value)));
        }

        Reply Info(Request r)
        {
            var err = Find(r, out var s);
            if (err != null) return err;
            var items = r.Query.Where(q => q.Key == "item").SelectMany(q => q.Value.Split(',')).Where(x => x != "").ToList();
            if (r["type"] != "stream") return Text(InfoText(s, items));
            int limit = MaxStreamSeconds;
            if (r["timeout"] != null && !Range(r["timeout"], 0, int.MaxValue, out limit)) return Fail(BadValue, "bad timeout");
            limit = Math.Min(limit, MaxStreamSeconds);
            return new Reply { Type = Multipart, Stream = st => InfoStream(st, s, items, limit) };
        }

        // "timestamp=..." then the named items (all when none is named): an exact name gives its
        // line, a group name such as "c.1" every name below it. "==" when the asking session holds
        // the control right, ":=" otherwise.
        string InfoText(Session s, List<string> items)
        {
            var all = new[] { new KeyValuePair<string, string>("s.control", ControlState(s)) }.Concat(values);
            string sep = s != null && s.Id == holder ? "==" : ":=";
            var sb = new StringBuilder("timestamp=" + Now + "\n");
            foreach (var kv in all)
                if (items.Count == 0 || items.Any(i => kv.Key == i || !values.ContainsKey(i) && i != "s.control" && kv.Key.StartsWith(i + ".")))
                    sb.Append(kv.Key).Append(sep).Append(kv.Value).Append('\n');
            return sb.ToString();
        }

        // One part at once, then one whenever the state changes or StreamIntervalMs passes, until
        // the time limit, the session's end, Stop or the client's disconnect.
        void InfoStream(Stream st, Session s, List<string> items, int seconds)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            var last = DateTime.MinValue;
            long seen = -1;
            while (running)
            {
                string text = null;
                lock (gate)
                {
                    if (s != null && !sessions.ContainsKey(s.Id)) break;
                    if (version != seen || (DateTime.UtcNow - last).TotalMilliseconds >= StreamIntervalMs)
                    {
                        seen = version;
                        text = InfoText(s, items);
                        if (s != null) s.Used = DateTime.UtcNow;
                    }
                }
                if (text != null)
                {
                    var body = Encoding.UTF8.GetBytes(text);
                    Ascii(st, "--boundary\r\nContent-Length: " + body.Length + "\r\n\r\n");
                    st.Write(body, 0, body.Length);
                    st.Flush();
                    last = DateTime.UtcNow;
                }
                if (DateTime.UtcNow >= end) break;
                Thread.Sleep(20);
            }
            Ascii(st, "--boundary--\r\n");
        }

        Reply Diagnose()
        {
            int up = (int)(DateTime.UtcNow - startedAt).TotalSeconds;
            return Text(Lines("==", "c.1.temperature", TemperatureCelsius + 273, "c.1.platform.time", PlatformTimeBase + up,
                "c.1.time", CameraTimeBase + up, "c.1.pan.count", panCount, "c.1.tilt.count", tiltCount, "c.1.zoom.count", zoomCount));
        }

        Reply Image(Request r)
        {
            var err = Find(r, out var s);
            if (err != null) return err;
            var v = Resolve(s, r);
            string pan = r["pan"] ?? Val("c.1.pan"), tilt = r["tilt"] ?? Val("c.1.tilt"), zoom = r["zoom"] ?? Val("c.1.zoom");
            if (v == null || !Int(pan, out _) || !Int(tilt, out _) || !Int(zoom, out _)) return Fail(BadValue, "bad image parameter");
            string what = "v=" + v + " w=" + v.N + " pan=" + pan + " tilt=" + tilt + " zoom=" + zoom;
            if (r["cache"] != "on" || !imageCache.TryGetValue(what, out var frame))
            {
                frame = new KeyValuePair<int, byte[]>(++frameNumber, Jpeg(v.W, v.H, "image frame=" + (frameNumber) + " s=" + s?.Id + " " + what));
                if (imageCache.Count > 100) imageCache.Clear();
                imageCache[what] = frame;
            }
            var reply = new Reply { Type = "image/jpeg", Body = frame.Value };
            reply.Headers.Add("Livescope-Frame-Number: " + frame.Key);
            return reply;
        }

        Reply Panorama(Request r)
        {
            var err = Find(r, out var s);
            if (err != null) return err;
            int n = 0;
            if (r["panorama"] != null && !Range(r["panorama"], 0, 99, out n)) return Fail(BadValue, "bad panorama");
            var reply = new Reply { Type = "image/jpeg", Body = Jpeg(1280, 320, "panorama=" + n + " seq=" + r["seq"] + " frame=" + ++frameNumber + " s=" + s?.Id) };
            reply.Headers.Add("Livescope-Frame-Number: " + frameNumber);
            return reply;
        }

        Reply VideoCgi(Request r)
        {
            var err = Find(r, out var s);
            if (err != null) return err;
            var v = Resolve(s, r);
            int seconds = MaxStreamSeconds;
            if (v == null || r["duration"] != null && !Range(r["duration"], 1, int.MaxValue, out seconds)) return Fail(BadValue, "bad video parameter");
            seconds = Math.Min(seconds, MaxStreamSeconds);
            return new Reply { Type = v.Type == "jpg" ? Multipart : "video/h264", Stream = st => VideoStream(st, s, v, seconds) };
        }

        // v.F frames a second for the given seconds; JPEG as multipart parts, H.264 as frames of a
        // 4-byte big-endian length (counting itself) and the payload. Ends early when the session
        // closes, on Stop or when the client goes away.
        void VideoStream(Stream st, Session s, Video v, int seconds)
        {
            bool jpeg = v.Type == "jpg";
            var start = DateTime.UtcNow;
            for (int i = 0; i < seconds * v.F && running; i++)
            {
                string text;
                lock (gate)
                {
                    if (s != null && !sessions.ContainsKey(s.Id)) break;
                    if (s != null) s.Used = DateTime.UtcNow;
                    text = "video frame=" + ++frameNumber + " s=" + s?.Id + " v=" + v + " w=" + v.N + " pan=" + Val("c.1.pan")
                        + " tilt=" + Val("c.1.tilt") + " zoom=" + Val("c.1.zoom");
                }
                if (jpeg)
                {
                    var b = Jpeg(v.W, v.H, text);
                    Ascii(st, "--boundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + b.Length + "\r\n\r\n");
                    st.Write(b, 0, b.Length);
                    Ascii(st, "\r\n");
                }
                else
                {
                    var payload = new byte[] { 0, 0, 0, 1, (byte)(i == 0 ? 0x65 : 0x41) }.Concat(Encoding.ASCII.GetBytes(text)).ToArray();
                    int len = payload.Length + 4;
                    st.Write(new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len }, 0, 4);
                    st.Write(payload, 0, payload.Length);
                }
                st.Flush();
                int wait = (int)(start.AddMilliseconds((i + 1) * 1000.0 / v.F) - DateTime.UtcNow).TotalMilliseconds;
                if (wait > 0) Thread.Sleep(wait);
            }
            if (jpeg) Ascii(st, "--boundary--\r\n");
        }

        // A baseline JPEG of w x h mid-grey pixels whose comment segment carries text: each 8x8
        // block is two bits, a DC difference of 0 and an end of block, both one-bit Huffman codes.
        static byte[] Jpeg(int w, int h, string text)
        {
            var o = new List<byte> { 0xFF, 0xD8 };
            void Segment(byte marker, IEnumerable<byte> data)
            {
                var d = data.ToArray();
                o.AddRange(new byte[] { 0xFF, marker, (byte)((d.Length + 2) >> 8), (byte)(d.Length + 2) });
                o.AddRange(d);
            }
            Segment(0xFE, Encoding.ASCII.GetBytes(text).Take(60000));
            Segment(0xDB, Enumerable.Range(0, 65).Select(i => (byte)(i == 0 ? 0 : 1)));
            Segment(0xC0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 });
            foreach (byte table in new byte[] { 0x00, 0x10 })
                Segment(0xC4, new byte[] { table, 1 }.Concat(new byte[15]).Concat(new byte[] { 0 }));
            Segment(0xDA, new byte[] { 1, 1, 0, 0, 63, 0 });
            int bits = (w + 7) / 8 * ((h + 7) / 8) * 2;
            var scan = new byte[(bits + 7) / 8];
            if (bits % 8 != 0) scan[scan.Length - 1] = (byte)(0xFF >> (bits % 8));
            o.AddRange(scan);
            o.AddRange(new byte[] { 0xFF, 0xD9 });
            return o.ToArray();
        }

        Reply AdminSet(Request r)
        {
            foreach (var q in r.Query) values[q.Key] = q.Value;
            version++;
            return Text(string.Concat(r.Query.Select(q => Lines("==", q.Key, q.Value))));
        }

        // The file or folder under Folder that a relative path names; null outside it or without a Folder.
        string Local(string relative)
        {
            if (Folder == null) return null;
            string root = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, relative.Replace('\\', '/').TrimStart('/')));
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
        }

        // Lines "d|- SIZE MMM dd yyyy HH:mm:ss NAME", folders first.
        Reply FileList(Request r)
        {
            string dir = Local(r["path"] ?? "");
            if (dir == null || !Directory.Exists(dir)) return NotFound();
            var info = new DirectoryInfo(dir);
            var entries = info.GetDirectories().OrderBy(d => d.Name, StringComparer.Ordinal).Select(d => "d 0 " + Stamp(d) + " " + d.Name)
                .Concat(info.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => "- " + f.Length + " " + Stamp(f) + " " + f.Name));
            return Text(string.Concat(entries.Select(e => e + "\n")));
        }

        static string Stamp(FileSystemInfo f) => f.LastWriteTime.ToString("MMM dd yyyy HH:mm:ss", Inv);

        Reply ServeFile(Request r)
        {
            string path = Local(r.Path);
            if (path == null || !File.Exists(path)) return NotFound();
            var when = File.GetLastWriteTimeUtc(path);
            when = when.AddTicks(-(when.Ticks % TimeSpan.TicksPerSecond));
            var reply = new Reply { Type = path.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream" };
            reply.Headers.Add("Last-Modified: " + when.ToString("r", Inv));
            if (DateTime.TryParse(r.Header("If-Modified-Since"), Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var since) && when <= since)
                reply.Code = 304;
            else
                reply.Body = File.ReadAllBytes(path);
            return reply;
        }
    }
}
