/*
 * Builds small MP4 files by hand and checks what H264DataExtractor reads from them. Each test
 * calls AnalyzeMoov first, which reads the video track of the moov. GetSPSPPS and GetVideoFrame
 * then return what it found: timing, counts, codec data and frames. Mp4 writes ftyp, an mdat of
 * three known samples and a moov whose sample tables each test can vary. Other tests check the
 * sample count of a fragment, the mdat check, and that broken input leaves no result.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Selnevel.Common.Tools;
using Xunit;

namespace Selnevel.Tests
{
    public class H264DataExtractorTests
    {
        /// <summary>
        /// Creation time written into mdhd. The expected start and end times are built on it.
        /// </summary>
        private static readonly DateTime Created = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        /// <summary>
        /// SPS and PPS carried in the avcC box, which the extractor must return unchanged.
        /// </summary>
        private static readonly byte[] Sps = { 0x67, 0x42, 0xC0, 0x1E, 0x8C }, Pps = { 0x68, 0xCE, 0x3C, 0x80 };
        /// <summary>
        /// Three samples of 4, 3 and 5 bytes, so every sample starts at a different offset in mdat.
        /// </summary>
        private static readonly byte[][] Samples = { new byte[] { 1, 2, 3, 4 }, new byte[] { 5, 6, 7 }, new byte[] { 8, 9, 10, 11, 12 } };

        /// <summary>
        /// Writes a 32-bit big-endian value, the form MP4 boxes use for their fields.
        /// </summary>
        private static byte[] U32(long v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        /// <summary>
        /// A box is its 32-bit size, which counts the 8-byte header, then its type and body. For
        /// example, Box("free") with a 12-byte body is 20 bytes.
        /// </summary>
        private static byte[] Box(string type, params byte[][] parts) =>
            U32(8 + parts.Sum(p => p.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(parts.SelectMany(p => p)).ToArray();
        private static byte[] Words(params long[] values) => values.SelectMany(U32).ToArray();

        // ftyp, mdat with three samples, then moov: a video trak (two-entry stts: one sample of
        // 3000 ticks, two of 1500; by default one sample per chunk and one avc1 entry, whose
        // data_reference_index is its number), an audio trak, and a free atom holding the milliseconds.
        // stsc is given as (first chunk, samples per chunk, description) triples, chunks by their first samples.
        private static byte[] Mp4(int stszCount = 3, long milliseconds = 250, byte[] sps = null,
            long[] stsc = null, int[] chunks = null, int descriptions = 1, bool audioFirst = false)
        {
            sps = sps ?? Sps;
            stsc = stsc ?? new long[] { 1, 1, 1 };
            chunks = chunks ?? new[] { 0, 1, 2 };
            var ftyp = Box("ftyp", Encoding.ASCII.GetBytes("isom"), U32(0));
            var mdat = Box("mdat", Samples);
            // Offset of the first sample in the file: ftyp's 16 bytes plus mdat's 8-byte header,
            // 24.
            long first = ftyp.Length + 8;
            // The SPS and PPS are each preceded by their length, taken from the arrays, so a
            // longer sps changes the box size.
            var avcC = Box("avcC", new byte[] { 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE1, 0, (byte)sps.Length }, sps, new byte[] { 1, 0, (byte)Pps.Length }, Pps);
            // stsz keeps stszCount of the sizes 4, 3, 5, 6, so stszCount 4 adds a sample that stts
            // does not count. stco puts each chunk at first plus the samples before it, so a chunk
            // starting at sample 2 sits at 24 + 4 + 3 = 31.
            var stbl = Box("stbl",
                Box("stsd", new[] { Words(0, descriptions) }.Concat(Enumerable.Range(1, descriptions).Select(d => Box("avc1", new byte[7], new[] { (byte)d }, new byte[70], avcC))).ToArray()),
                Box("stts", Words(0, 2, 1, 3000, 2, 1500)),
                Box("stss", Words(0, 2, 1, 3)),
                Box("stsc", Words(new long[] { 0, stsc.Length / 3 }.Concat(stsc).ToArray())),
                Box("stsz", Words(0, 0, stszCount, 4, 3, 5, 6).Take(12 + 4 * stszCount).ToArray()),
                Box("stco", Words(new long[] { 0, chunks.Length }.Concat(chunks.Select(c => first + Samples.Take(c).Sum(b => b.Length))).ToArray())));
            // tkhd's last two words give a 640x360 size in 16.16 fixed point. mdhd gives seconds
            // since 1904, timescale 90000 and duration 6000.
            var video = Box("trak",
                Box("tkhd", new byte[76], Words(640 << 16, 360 << 16)),
                Box("mdia",
                    Box("mdhd", Words(0, (long)(Created - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, 0, 90000, 6000)),
                    Box("hdlr", Words(0, 0), Encoding.ASCII.GetBytes("vide")),
                    Box("minf", Box("vmhd", Words(0, 0, 0)), stbl)));
            var audio = Box("trak", Box("mdia", Box("hdlr", Words(0, 0), Encoding.ASCII.GetBytes("soun"))));
            // The free box's first word holds the milliseconds added to the mdhd creation time.
            var moov = Box("moov", Box("mvhd", new byte[100]), audioFirst ? audio : video, audioFirst ? video : audio, Box("free", Words(milliseconds, 0, 0)));
            return ftyp.Concat(mdat).Concat(moov).ToArray();
        }

        [Fact]
        public void ReadsFramesTimesAndCodecDataFromAnMp4()
        {
            var x = new H264DataExtractor();
            Assert.True(x.AnalyzeMoov(Mp4()));
            Assert.Equal(new uint[] { 90000, 6000, 3, 2 }, new[] { x.VideoTimeScale, x.VideoDuration, x.TotalVideoFrameCount, x.TotalVideoBlockCount });
            Assert.Equal(Created.AddMilliseconds(250), x.VideoStartTime);
            // Duration 6000 at timescale 90000 is 66.666 ms after the start time.
            Assert.Equal(Created.AddMilliseconds(250 + 66.666), x.VideoEndTime, TimeSpan.FromMilliseconds(1));

            Assert.True(x.GetSPSPPS(out byte[] sps, out byte[] pps));
            Assert.Equal(Sps, sps);
            Assert.Equal(Pps, pps);

            Assert.True(x.GetVideoFrame(out H264DataExtractorBase.Frame[] frames));
            Assert.Equal(Samples, frames.Select(f => f.Data));
            // stts gives 3000 ticks, then 1500 twice. At 90000 per second these are 33.333 and
            // 16.667 ms.
            Assert.Equal(new[] { 33.333, 16.667, 16.667 }, frames.Select(f => Math.Round(f.Duration, 3)));
            // stss marks samples 1 and 3 as key frames.
            Assert.Equal(new[] { true, false, true }, frames.Select(f => f.IsKeyFrame));
            Assert.Equal(x.VideoStartTime, frames[0].Time);
            // 3000 ticks at 90000 per second is 1/30 s, which is 333333 TimeSpan ticks.
            Assert.Equal(TimeSpan.FromTicks(333333), frames[1].Time - frames[0].Time);
            // CodecInformation holds the sample's whole avc1 entry, so its type sits at bytes 4 to
            // 7.
            Assert.Equal("avc1", Encoding.ASCII.GetString(frames[2].CodecInformation, 4, 4));
        }

        // Chunk 1 holds samples 1 and 2 of description 1, chunk 2 sample 3 of description 2.
        [Fact]
        public void ReadsChunksOfSeveralSamplesWithTheirDescriptions()
        {
            var x = new H264DataExtractor();
            // stsc triples (1,2,1) and (2,1,2) mean: from chunk 1, two samples per chunk with
            // description 1; from chunk 2, one sample with description 2. The two chunks begin at
            // samples 0 and 2.
            Assert.True(x.AnalyzeMoov(Mp4(stsc: new long[] { 1, 2, 1, 2, 1, 2 }, chunks: new[] { 0, 2 }, descriptions: 2)));
            Assert.True(x.GetVideoFrame(out H264DataExtractorBase.Frame[] frames));
            Assert.Equal(Samples, frames.Select(f => f.Data));
            // Byte 15 of an avc1 entry is the low byte of data_reference_index, which Mp4 sets to
            // the entry's number. It shows which description each sample got.
            Assert.Equal(new byte[] { 1, 1, 2 }, frames.Select(f => f.CodecInformation[15]));
        }

        [Fact]
        public void FindsTheVideoTrakAfterAnAudioTrak()
        {
            var x = new H264DataExtractor();
            Assert.True(x.AnalyzeMoov(Mp4(audioFirst: true)));
            Assert.Equal(3u, x.TotalVideoFrameCount);
        }

        // An avcC box of 103 bytes: its size byte 0x67 is not the SPS (the old scan never ended).
        [Fact]
        public async Task ReadsSpsAndPpsWhenTheAvcCSizeLooksLikeAnSps()
        {
            // Grows the SPS to 80 bytes, making the avcC box 8 + 8 + 80 + 3 + 4 = 103 bytes.
            var sps = Sps.Concat(new byte[75]).ToArray();
            var x = new H264DataExtractor();
            Assert.True(x.AnalyzeMoov(Mp4(sps: sps)));
            byte[] s = null, p = null;
            // Runs the read on a worker and waits at most five seconds, so a read that never ends
            // fails the test instead of hanging it.
            var read = Task.Run(() => x.GetSPSPPS(out s, out p));
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
            Assert.True(await read);
            Assert.Equal(sps, s);
            Assert.Equal(Pps, p);
        }

        // No data, no moov, or sample tables that disagree (stsz lists 4 samples, stts 3): no result,
        // and nothing left from an earlier file.
        [Fact]
        public void RejectsMissingOrInconsistentMovieData()
        {
            var x = new H264DataExtractor();
            Assert.False(x.AnalyzeMoov(null));
            // ftyp and the whole mdat, 16 + 8 + 12 bytes, cut off before moov.
            Assert.False(x.AnalyzeMoov(Mp4().Take(16 + 8 + 12).ToArray()));
            Assert.True(x.AnalyzeMoov(Mp4()));
            // A failed analysis after a good one clears its counts and frames.
            Assert.False(x.AnalyzeMoov(Mp4(stszCount: 4)));
            Assert.Equal(0u, x.TotalVideoFrameCount);
            Assert.False(x.GetVideoFrame(out _));
        }

        [Fact]
        public void MillisecondsOutside0To999AreLeftOut()
        {
            var x = new H264DataExtractor();
            // 1000 ms is out of range, so the start time is the mdhd creation time alone.
            Assert.True(x.AnalyzeMoov(Mp4(milliseconds: 1000)));
            Assert.Equal(Created, x.VideoStartTime);
        }

        [Fact]
        public void ReadsTheSampleCountOfAFragmentAndFindsMdat()
        {
            // trun's second word gives a sample count of 7.
            var moof = Box("moof", Box("mfhd", Words(0, 1)), Box("traf", Box("tfhd", Words(0, 1)), Box("trun", Words(0, 7))));
            var x = new H264DataExtractor();
            uint count = 0;
            Assert.True(x.AnalyzeMoof(moof, ref count));
            Assert.Equal(7u, count);
            Assert.False(x.AnalyzeMoof(moof.Concat(new byte[4]).ToArray(), ref count)); // size must be the whole buffer
            Assert.True(x.IsMdat(Mp4()));
            // A moof buffer does not count as an mdat.
            Assert.False(x.IsMdat(moof));
        }
    }
}
