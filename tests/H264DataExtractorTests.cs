using System;
using System.Linq;
using System.Text;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class H264DataExtractorTests
    {
        private static readonly DateTime Created = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x8C }, Pps = { 0x68, 0xCE, 0x3C, 0x80 };
        private static readonly byte[][] Samples = { new byte[] { 1, 2, 3, 4 }, new byte[] { 5, 6, 7 }, new byte[] { 8, 9, 10, 11, 12 } };

        private static byte[] U32(long v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        private static byte[] Box(string type, params byte[][] parts) =>
            U32(8 + parts.Sum(p => p.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(parts.SelectMany(p => p)).ToArray();
        private static byte[] Words(params long[] values) => values.SelectMany(U32).ToArray();

        // ftyp, mdat with three samples, then moov: a video trak (two-entry stts: one sample of
        // 3000 ticks, two of 1500), an audio trak, and a free atom holding the milliseconds.
        private static byte[] Mp4(int stszCount = 3, long milliseconds = 250)
        {
            var ftyp = Box("ftyp", Encoding.ASCII.GetBytes("isom"), U32(0));
            var mdat = Box("mdat", Samples);
            long first = ftyp.Length + 8;
            var avcC = Box("avcC", new byte[] { 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE1, 0, (byte)Sps.Length }, Sps, new byte[] { 1, 0, (byte)Pps.Length }, Pps);
            var stbl = Box("stbl",
                Box("stsd", Words(0, 1), Box("avc1", new byte[78], avcC)),
                Box("stts", Words(0, 2, 1, 3000, 2, 1500)),
                Box("stss", Words(0, 2, 1, 3)),
                Box("stsc", Words(0, 1, 1, 1, 1)),
                Box("stsz", Words(0, 0, stszCount, 4, 3, 5, 6).Take(12 + 4 * stszCount).ToArray()),
                Box("stco", Words(0, 3, first, first + 4, first + 7)));
            var video = Box("trak",
                Box("tkhd", new byte[76], Words(640 << 16, 360 << 16)),
                Box("mdia",
                    Box("mdhd", Words(0, (long)(Created - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, 0, 90000, 6000)),
                    Box("hdlr", Words(0, 0), Encoding.ASCII.GetBytes("vide")),
                    Box("minf", Box("vmhd", Words(0, 0, 0)), stbl)));
            var audio = Box("trak", Box("mdia", Box("hdlr", Words(0, 0), Encoding.ASCII.GetBytes("soun"))));
            var moov = Box("moov", Box("mvhd", new byte[100]), video, audio, Box("free", Words(milliseconds, 0, 0)));
            return ftyp.Concat(mdat).Concat(moov).ToArray();
        }

        [Fact]
        public void ReadsFramesTimesAndCodecDataFromAnMp4()
        {
            var x = new H264DataExtractor();
            Assert.True(x.AnalyzeMoov(Mp4()));
            Assert.Equal(new uint[] { 90000, 6000, 3, 2 }, new[] { x.VideoTimeScale, x.VideoDuration, x.TotalVideoFrameCount, x.TotalVideoBlockCount });
            Assert.Equal(Created.AddMilliseconds(250), x.VideoStartTime);
            Assert.Equal(Created.AddMilliseconds(250 + 66.666), x.VideoEndTime, TimeSpan.FromMilliseconds(1));

            Assert.True(x.GetSPSPPS(out byte[] sps, out byte[] pps));
            Assert.Equal(Sps, sps);
            Assert.Equal(Pps, pps);

            Assert.True(x.GetVideoFrame(out H264DataExtractorBase.Frame[] frames));
            Assert.Equal(Samples, frames.Select(f => f.Data));
            Assert.Equal(new[] { 33.333, 16.667, 16.667 }, frames.Select(f => Math.Round(f.Duration, 3)));
            Assert.Equal(new[] { true, false, true }, frames.Select(f => f.IsKeyFrame));
            Assert.Equal(x.VideoStartTime, frames[0].Time);
            Assert.Equal(TimeSpan.FromTicks(333333), frames[1].Time - frames[0].Time);
            Assert.Equal("avc1", Encoding.ASCII.GetString(frames[2].CodecInformation, 4, 4));
        }

        // No data, no moov, or sample tables that disagree (stsz lists 4 samples, stts 3): no result,
        // and nothing left from an earlier file.
        [Fact]
        public void RejectsMissingOrInconsistentMovieData()
        {
            var x = new H264DataExtractor();
            Assert.False(x.AnalyzeMoov(null));
            Assert.False(x.AnalyzeMoov(Mp4().Take(16 + 8 + 12).ToArray()));
            Assert.True(x.AnalyzeMoov(Mp4()));
            Assert.False(x.AnalyzeMoov(Mp4(stszCount: 4)));
            Assert.Equal(0u, x.TotalVideoFrameCount);
            Assert.False(x.GetVideoFrame(out _));
        }

        [Fact]
        public void MillisecondsOutside0To999AreLeftOut()
        {
            var x = new H264DataExtractor();
            Assert.True(x.AnalyzeMoov(Mp4(milliseconds: 1000)));
            Assert.Equal(Created, x.VideoStartTime);
        }

        [Fact]
        public void ReadsTheSampleCountOfAFragmentAndFindsMdat()
        {
            var moof = Box("moof", Box("mfhd", Words(0, 1)), Box("traf", Box("tfhd", Words(0, 1)), Box("trun", Words(0, 7))));
            var x = new H264DataExtractor();
            uint count = 0;
            Assert.True(x.AnalyzeMoof(moof, ref count));
            Assert.Equal(7u, count);
            Assert.False(x.AnalyzeMoof(moof.Concat(new byte[4]).ToArray(), ref count)); // size must be the whole buffer
            Assert.True(x.IsMdat(Mp4()));
            Assert.False(x.IsMdat(moof));
        }
    }
}
