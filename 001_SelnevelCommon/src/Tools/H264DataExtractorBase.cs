/*
 * Reads the atom tree of an MP4-style file held in a byte array and fills a FileData with the
 * video track's sample table: per-sample duration, key-frame flag, size, byte offset and avc1
 * sample description, plus timescale, duration, creation time and frame size. AnalyzeTRAKAtom
 * drives the parse and locates each atom with the Seek overloads, which walk sibling atoms by
 * their big-endian size and type headers and return the offset just past the header. The sample
 * table atoms are read in a fixed order that later steps rely on: stts sizes Samples, stss and
 * stsc need it non-empty, stsc leaves chunk numbers in ChunkOffset, and stco turns them into
 * offsets using stsz's sizes. AnalyzeFREEAtom separately reads a millisecond value into FileData.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Collections.Generic;

namespace Selnevel.Common.Tools
{
    public class H264DataExtractorBase : IDisposable
     {
        public class FileData : IDisposable
        {
            /// <summary>
            /// The values double as indexes into FileData.Tracks, and MaxSize gives its length of
            /// three; None marks a handler type that is not read.
            /// </summary>
            public enum TrackType
            {
                None = -1,
                Video,
                Audio,
                Text,

                MaxSize
            }

            public FileStream Stream { get; set; }
            /// <summary>
            /// Stays int.MinValue unless AnalyzeFREEAtom finds a value from 0 to 999.
            /// </summary>
            public int CreationMilliSecondSection { get; set; }
            public byte[] Data { get; set; }

            public Track[] Tracks { get; private set; }

            public FileData()
            {
                CreationMilliSecondSection = int.MinValue;
                Stream = null;

                // Every type slot gets an empty Track, so each slot already holds a Track for the
                // parsers to fill.
                Tracks = new Track[(int)TrackType.MaxSize];
                for (int i = 0; i < Tracks.Length; ++i)
                {
                    Tracks[i] = new Track();
                }
            }

            ~FileData()
            {
                Dispose();
            }

            /// <summary>
            /// Closes the stream and disposes each track, then nulls the fields, so a second call,
            /// such as the finalizer's, does nothing; afterwards Tracks is null.
            /// </summary>
            public void Dispose()
            {
                if (Stream != null)
                {
                    Stream.Close();
                    Stream = null;
                }

                if (Tracks != null)
                {
                    for (int i = 0; i < Tracks.Length; ++i)
                    {
                        if (Tracks[i] != null)
                        {
                            Tracks[i].Dispose();
                            Tracks[i] = null;
                        }
                    }

                    Tracks = null;
                }
            }
        }

        public class Track : IDisposable
        {
            /// <summary>
            /// Set in the constructor to the MP4 time base; the mdhd parse adds its creation_time
            /// seconds to it.
            /// </summary>
            public DateTime CreationTime { get; set; }

            /// <summary>
            /// Ticks per second for Duration and for each Sample.Delta.
            /// </summary>
            public uint TimeScale { get; set; }

            public uint Duration { get; set; }

            public Size VideoSize { get; set; }

            public uint KeyFrameCount { get; set; }

            /// <summary>
            /// Zero once Dispose has nulled Samples.
            /// </summary>
            public uint SampleCount
            {
                get
                {
                    return ((Samples != null) ? ((uint)Samples.Length) : 0);
                }
            }

            public List<byte[]> CodecInformations { get; set; }

            /// <summary>
            /// A field rather than a property, which lets the parsers pass it by ref to
            /// Array.Resize; it starts empty and is first sized by stts.
            /// </summary>
            public Sample[] Samples = new Sample[0];

            public Track()
            {
                CreationTime = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeScale = 0;
                Duration = 0;
                VideoSize = Size.Empty;
                KeyFrameCount = 0;
                CodecInformations = new List<byte[]>();
            }

            ~Track()
            {
                Dispose();
            }

            /// <summary>
            /// Only drops references; SampleCount is zero afterwards.
            /// </summary>
            public void Dispose()
            {
                if (Samples != null)
                {
                    for (int i = 0; i < Samples.Length; ++i)
                    {
                        if (Samples[i] != null)
                        {
                            Samples[i] = null;
                        }
                    }

                    Samples = null;
                }

                if (CodecInformations != null)
                {
                    for (int i = 0; i < CodecInformations.Count; ++i)
                    {
                        if (CodecInformations[i] != null)
                        {
                            CodecInformations[i] = null;
                        }
                    }

                    CodecInformations.Clear();
                    CodecInformations = null;
                }
            }
        }

        public class Sample
        {
            /// <summary>
            /// Sample duration in TimeScale ticks, taken from stts.
            /// </summary>
            public uint Delta { get; set; }

            public bool IsKeyFrame { get; set; }

            public uint SampleSize { get; set; }

            /// <summary>
            /// Holds the 1-based chunk number after stsc, and the byte offset in the file after
            /// stco.
            /// </summary>
            public uint ChunkOffset { get; set; }

            /// <summary>
            /// Zero-based index into the sample descriptions. -1 means stsc has not assigned it
            /// yet, and stsc relies on that so an earlier table entry does not overwrite samples a
            /// later entry already assigned.
            /// </summary>
            public int SampleDescriptionIndex { get; set; }

            public Sample()
            {
                Delta = 0;
                IsKeyFrame = false;
                SampleSize = 0;
                ChunkOffset = 0;
                SampleDescriptionIndex = -1;
            }
        }

        public class Frame
        {
            public byte[] Data { get; set; }

            public DateTime Time { get; set; }

            public double Duration { get; set; }

            public bool IsKeyFrame { get; set; }

            public byte[] CodecInformation { get; set; }

            public Frame()
            {
                Data = null;
                Time = DateTime.MinValue;
                Duration = -1;
                IsKeyFrame = false;
                CodecInformation = null;
            }

            ~Frame()
            {
                Dispose();
            }

            public void Dispose()
            {
                if (Data != null)
                {
                    Data = null;
                }

                if (CodecInformation != null)
                {
                    CodecInformation = null;
                }
            }
        }

        /// <summary>
        /// Releases nothing at this level; overrides can release what a derived class holds.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Returns true once at least one video trak has been read completely, and that stays true
        /// even if a later trak fails. Non-video traks are skipped. A missing mdia, or any failure
        /// after hdlr in a video trak, ends the whole scan. All data goes into the Video slot,
        /// since the hdlr check yields no other type.
        /// </summary>
        protected bool AnalyzeTRAKAtom(byte[] dataBuffer, long offset, ref FileData fileData)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (offset >= dataBuffer.Length))
            {
                return false;
            }

            bool result = false;
            uint atomSize = 0;
            long index = 0;

            // Seek returns the trak's body start and body size, so setting offset to their sum
            // makes the next search begin at the following sibling atom.
            while ((index = Seek(dataBuffer, offset, "trak", ref atomSize)) >= 0)
            {
                FileData.TrackType type = FileData.TrackType.None;

                long trakIndex = index;
                offset = index + atomSize;

                // Child atoms are searched from the parent's body start; Seek then steps only over
                // siblings at that level.
                if ((index = Seek(dataBuffer, trakIndex, "mdia")) < 0)
                {
                    break;
                }

                long mdiaIndex = index;
                // A missing hdlr, or a handler other than "vide", moves on to the next trak.
                if (((index = Seek(dataBuffer, mdiaIndex, "hdlr")) < 0) ||
                    ((type = GetTrackTypeFromMDIA_HDLRAtom(dataBuffer, index)) == FileData.TrackType.None))
                {
                    continue;
                }

                // minf is searched inside mdia and stbl inside minf; the sample table atoms below
                // are all children of stbl.
                if (((index = Seek(dataBuffer, mdiaIndex, "mdhd")) < 0) ||
                    (!GetTrackDataFromMDHDAtom(dataBuffer, index, ref fileData.Tracks[(int)type])) ||
                    ((index = Seek(dataBuffer, mdiaIndex, "minf")) < 0) ||
                    ((index = Seek(dataBuffer, index, "stbl")) < 0))
                {
                    break;
                }

                long stblIndex = index;
                if (((index = Seek(dataBuffer, stblIndex, "stsd", ref atomSize)) < 0) ||
                    (!GetCodecInformationFromSTSDAtom(dataBuffer, index, ref fileData.Tracks[(int)type])))
                {
                    break;
                }

                // Order matters: stts creates the Samples entries that stss and stsc require, and
                // stco needs both stsc's chunk numbers and stsz's sizes.
                if (((index = Seek(dataBuffer, stblIndex, "stts")) < 0) ||
                    (!GetTrackDataFromSTTSAtom(dataBuffer, index, ref fileData.Tracks[(int)type])) ||
                    ((index = Seek(dataBuffer, stblIndex, "stss")) < 0) ||
                    (!GetTrackDataFromSTSSAtom(dataBuffer, index, ref fileData.Tracks[(int)type])) ||
                    ((index = Seek(dataBuffer, stblIndex, "stsc")) < 0) ||
                    (!GetTrackDataFromSTSCAtom(dataBuffer, index, ref fileData.Tracks[(int)type])) ||
                    ((index = Seek(dataBuffer, stblIndex, "stsz")) < 0) ||
                    (!GetTrackDataFromSTSZAtom(dataBuffer, index, ref fileData.Tracks[(int)type])) ||
                    ((index = Seek(dataBuffer, stblIndex, "stco")) < 0) ||
                    (!GetTrackDataFromSTCOAtom(dataBuffer, index, ref fileData.Tracks[(int)type])))
                {
                    break;
                }

                if (type == FileData.TrackType.Video)
                {
                    // tkhd is a direct child of trak, so it is searched from trakIndex rather than
                    // from mdia.
                    if (((index = Seek(dataBuffer, trakIndex, "tkhd")) < 0) ||
                        (!GetTrackDataFromTKHDAtom(dataBuffer, index, ref fileData.Tracks[(int)type])))
                    {
                        break;
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Walks atoms from the stream's current position. On success the stream sits just past the
        /// found header and atomSize holds that atom's body length. On a short read the position is
        /// restored and false is returned.
        /// </summary>
        protected bool Seek(FileStream fileStream, string seekAtomType, ref uint atomSize)
        {
            atomSize = 0;

            if (fileStream == null)
            {
                return false;
            }

            long index = fileStream.Position;
            byte[] sizeBuffer = new byte[4], typeBuffer = new byte[4];
            string type = string.Empty;
            while (type != seekAtomType)
            {
                // Skips the body of the atom just read; on the first pass atomSize is 0, so
                // nothing is skipped.
                fileStream.Seek(atomSize, SeekOrigin.Current);

                if (sizeBuffer.Length != fileStream.Read(sizeBuffer, 0, sizeBuffer.Length))
                {
                    fileStream.Position = index;
                    return false; // 読込失敗
                }
                if (typeBuffer.Length != fileStream.Read(typeBuffer, 0, typeBuffer.Length))
                {
                    fileStream.Position = index;
                    return false; // 読込失敗
                }

                // Header sizes are big-endian and include the 8 header bytes; reversing lets
                // BitConverter read them on a little-endian host, and subtracting 8 leaves the
                // body length.
                Array.Reverse(sizeBuffer);
                atomSize = BitConverter.ToUInt32(sizeBuffer, 0) - 8;
                type = Encoding.ASCII.GetString(typeBuffer);
            }

            return true;
        }

        protected long Seek(byte[] dataBuffer, long offset, string seekAtomType)
        {
            uint atomSize = 0;

            return Seek(dataBuffer, offset, seekAtomType, ref atomSize);
        }

        /// <summary>
        /// Returns the offset just past the found atom's 8-byte header, or -1. Example: an atom of
        /// size 16 at offset 0 followed by "moov" gives, for "moov", index 8 and body 8 on the
        /// first pass, then a header at 16 and a result of 24.
        /// </summary>
        protected long Seek(byte[] dataBuffer, long offset, string seekAtomType, ref uint atomSize)
        {
            atomSize = 0;

            if ((dataBuffer == null) ||
                (offset < 0) || (dataBuffer.Length <= offset))
            {
                return -1;
            }

            long index = offset;
            byte[] sizeBuffer = new byte[4], typeBuffer = new byte[4];
            string type = string.Empty;
            while (type != seekAtomType)
            {
                index += atomSize;

                // Stops when fewer than 8 bytes remain for the next header.
                if (dataBuffer.Length < index + 8)
                {
                    // 読込失敗
                    return -1;
                }

                Array.Copy(dataBuffer, index, sizeBuffer, 0, sizeBuffer.Length);
                index += sizeBuffer.Length;

                Array.Copy(dataBuffer, index, typeBuffer, 0, typeBuffer.Length);
                index += typeBuffer.Length;

                Array.Reverse(sizeBuffer);
                atomSize = BitConverter.ToUInt32(sizeBuffer, 0) - 8;
                type = Encoding.ASCII.GetString(typeBuffer);
            }

            return index;
        }

        /// <summary>
        /// The handler type sits 8 bytes into the hdlr body, after version/flags and a 4-byte
        /// field; only "vide" maps to a track type.
        /// </summary>
        private FileData.TrackType GetTrackTypeFromMDIA_HDLRAtom(byte[] dataBuffer, long offset)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 12))
            {
                return FileData.TrackType.None;
            }

            byte[] typeBuffer = new byte[4];
            FileData.TrackType type = FileData.TrackType.None;

            Array.Copy(dataBuffer, offset + 8, typeBuffer, 0, typeBuffer.Length);
            string typeString = Encoding.ASCII.GetString(typeBuffer);
            switch (typeString)
            {
                case "vide":
                    type = FileData.TrackType.Video;
                    break;

                default:
                    type = FileData.TrackType.None;
                    break;
            }

            return type;
        }

        /// <summary>
        /// Reads the 32-bit field layout, with creation_time at +4, time_scale at +12 and duration
        /// at +16 of the body, which needs 20 bytes.
        /// </summary>
        private bool GetTrackDataFromMDHDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 20) ||
                (track == null))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];

            // creation_time
            Array.Copy(dataBuffer, offset + 4, dataBuffer4, 0, dataBuffer4.Length);
            Array.Reverse(dataBuffer4);
            track.CreationTime = track.CreationTime.AddSeconds(BitConverter.ToUInt32(dataBuffer4, 0));

            // time_scale
            Array.Copy(dataBuffer, offset + 12, dataBuffer4, 0, dataBuffer4.Length);
            Array.Reverse(dataBuffer4);
            track.TimeScale = BitConverter.ToUInt32(dataBuffer4, 0);

            // duration
            Array.Copy(dataBuffer, offset + 16, dataBuffer4, 0, dataBuffer4.Length);
            Array.Reverse(dataBuffer4);
            track.Duration = BitConverter.ToUInt32(dataBuffer4, 0);

            return true;
        }

        /// <summary>
        /// Reads the entry count after version/flags, then appends each avc1 sample entry whole to
        /// CodecInformations; returns true if any entry was kept.
        /// </summary>
        private bool GetCodecInformationFromSTSDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8))
            {
                return false;
            }

            bool result = false;
            byte[] dataBuffer4 = new byte[4];

            // skip version & flags
            offset += 4;

            // number of codec information
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;

            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            for (uint i = 0; i < num; ++i)
            {
                byte[] codecInformation = null;

                if (GetCodecInformation(dataBuffer, ref offset, out codecInformation))
                {
                    result = true;
                    track.CodecInformations.Add(codecInformation);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the entry including its size and type header, using the 32-bit length at its
        /// start; offset moves past the entry only when it is copied.
        /// </summary>
        private bool GetCodecInformation(byte[] dataBuffer, ref long offset, out byte[] codecInformation)
        {
            codecInformation = null;

            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // length
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            Array.Reverse(dataBuffer4);
            uint length = BitConverter.ToUInt32(dataBuffer4, 0);

            // sample entry name
            Array.Copy(dataBuffer, offset + 4, dataBuffer4, 0, dataBuffer4.Length);
            if ((Encoding.ASCII.GetString(dataBuffer4) == "avc1") &&
                (dataBuffer.Length >= offset + length))
            {
                codecInformation = new byte[length];
                Array.Copy(dataBuffer, offset, codecInformation, 0, length);

                offset += length;

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Each stts entry is an 8-byte run of (sample count, delta), and runs follow one another.
        /// With entries (3, 1000) and (2, 500) on an empty track, Samples grows to 3 and then 5;
        /// samples 0 to 2 get delta 1000 and samples 3 to 4 get 500. Returns true only if every
        /// entry was applied.
        /// </summary>
        private bool GetTrackDataFromSTTSAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8) ||
                (track == null))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // skip version & flags
            offset += 4;

            // number of entries
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;

            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            if (dataBuffer.Length >= offset + (num * dataBuffer4.Length * 2))
            {
                uint i = 0;
                uint index = 0;
                for (i = 0; i < num; ++i)
                {
                    // count of sample
                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;
                    Array.Reverse(dataBuffer4);
                    uint sampleNum = BitConverter.ToUInt32(dataBuffer4, 0);

                    // the length in the time scale
                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;
                    Array.Reverse(dataBuffer4);
                    uint delta = BitConverter.ToUInt32(dataBuffer4, 0);

                    // When Samples is already longer than the runs so far, a run must fit inside
                    // it; otherwise Samples grows by the run length.
                    if (track.SampleCount <= index)
                    {
                        // Keeps the new length within int, since Array.Resize takes an int.
                        if ((ulong)index + sampleNum > int.MaxValue)
                        {
                            // error
                            break;
                        }

                        Array.Resize(ref track.Samples, (int)(index + sampleNum));
                    }
                    else if (track.SampleCount < index + sampleNum)
                    {
                        // error
                        break;
                    }

                    for (uint j = index; j < index + sampleNum; ++j)
                    {
                        if (track.Samples[j] == null)
                        {
                            track.Samples[j] = new Sample();
                        }

                        track.Samples[j].Delta = delta;
                    }

                    index += sampleNum;
                }

                // i equals num only when no entry broke out early.
                if (i == num)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Each stss entry is a 1-based sample number to mark as a key frame, so entries 1 and 31
        /// mark Samples[0] and Samples[30] and add 2 to KeyFrameCount. This needs Samples from
        /// stts; a number of 0, one past the end, or one for a missing sample ends with false.
        /// </summary>
        private bool GetTrackDataFromSTSSAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8) ||
                (track == null) ||
                (track.SampleCount <= 0))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // skip version & flags
            offset += 4;

            // number of entries
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;

            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            if (dataBuffer.Length >= offset + (num * dataBuffer4.Length))
            {
                uint i = 0;
                for (i = 0; i < num; ++i)
                {
                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;

                    Array.Reverse(dataBuffer4);
                    uint sampleNumber = BitConverter.ToUInt32(dataBuffer4, 0);

                    if ((sampleNumber == 0) ||
                        (track.SampleCount < sampleNumber) ||
                        (track.Samples[sampleNumber - 1] == null))
                    {
                        // error
                        break;
                    }

                    track.Samples[sampleNumber - 1].IsKeyFrame = true;
                    ++track.KeyFrameCount;
                }

                if (i == num)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps samples to chunks from 12-byte entries of (first_chunk, samples_per_chunk,
        /// sample_description_index), where both indexes are 1-based.
        /// </summary>
        private bool GetTrackDataFromSTSCAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8) ||
                (track == null) ||
                (track.SampleCount <= 0))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // skip version & flags
            offset += 4;

            // number of entries
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;

            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            if (dataBuffer.Length >= offset + (num * dataBuffer4.Length * 3))
            {
                uint[] firstChunk = new uint[num];
                uint[] samplesPerChunk = new uint[num];
                uint[] description = new uint[num];
                uint[] firstSample = new uint[num];

                uint i = 0;
                for (i = 0; i < num; ++i)
                {
                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;
                    Array.Reverse(dataBuffer4);
                    firstChunk[i] = BitConverter.ToUInt32(dataBuffer4, 0);

                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;
                    Array.Reverse(dataBuffer4);
                    samplesPerChunk[i] = BitConverter.ToUInt32(dataBuffer4, 0);

                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;
                    Array.Reverse(dataBuffer4);
                    description[i] = BitConverter.ToUInt32(dataBuffer4, 0);

                    // firstSample is the zero-based first sample of each run, so entries (1, 10,
                    // 1) and (3, 5, 1) give 0 and 0 + (3 - 1) * 10 = 20.
                    firstSample[i] = (i == 0) ? 0 : firstSample[i - 1] + ((firstChunk[i] - firstChunk[i - 1]) * samplesPerChunk[i - 1]);
                }

                // Runs are applied from last to first, each over every sample from its firstSample
                // on, and the negative-index check lets a run fill only samples that a later run
                // left unassigned. In the example, samples from 20 on get chunk 3 + (j - 20) / 5,
                // so sample 25 is in chunk 4; samples 0 to 19 get chunk 1 + j / 10. num > 0 skips
                // an empty table, and the break at i == 0 ends the loop because i is unsigned.
                for (i = num - 1; num > 0; --i)
                {
                    for (uint j = firstSample[i]; j < track.SampleCount; ++j)
                    {
                        // update only first data
                        if ((track.Samples[j] != null) &&
                            (track.Samples[j].SampleDescriptionIndex < 0))
                        {
                            track.Samples[j].SampleDescriptionIndex = (int)description[i] - 1;
                            // the sample's chunk number, which stco turns into the sample's offset
                            track.Samples[j].ChunkOffset = firstChunk[i] + ((j - firstSample[i]) / samplesPerChunk[i]);
                        }
                    }

                    if (i == 0)
                    {
                        break;
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// The sample size field gives either one size for every sample, when non-zero, or is
        /// followed by a table of num 4-byte sizes; the body needs at least 12 bytes for
        /// version/flags, size and count.
        /// </summary>
        private bool GetTrackDataFromSTSZAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 12) ||
                (track == null))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // skip version & flags
            offset += 4;

            // sample size 
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;
            Array.Reverse(dataBuffer4);
            uint size = BitConverter.ToUInt32(dataBuffer4, 0);

            // number of entries
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;
            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            if ((num > int.MaxValue) ||
                ((size == 0) && (dataBuffer.Length < offset + (num * dataBuffer4.Length))))
            {
                return false;
            }

            // With no samples yet, stsz's count sizes Samples; a count larger than the existing
            // Samples is rejected.
            if (track.SampleCount <= 0)
            {
                Array.Resize(ref track.Samples, (int)num);
            }
            else if (track.SampleCount < num)
            {
                return false;
            }

            // A fixed size is applied to the first num samples.
            if (size != 0)
            {
                for (uint i = 0; i < num; ++i)
                {
                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }
                    track.Samples[i].SampleSize = size;
                }

                result = true;
            }
            else if (dataBuffer.Length >= offset + (num * dataBuffer4.Length))
            {
                for (uint i = 0; i < num; ++i)
                {
                    Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
                    offset += dataBuffer4.Length;

                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }
                    Array.Reverse(dataBuffer4);
                    track.Samples[i].SampleSize = BitConverter.ToUInt32(dataBuffer4, 0);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// stco is a table of num 32-bit chunk offsets. Walking the samples in order, the first
        /// sample of each chunk takes that chunk's offset from the table, and each later sample in
        /// the same chunk takes the previous sample's offset plus its size. For example, chunk 1 at
        /// offset 1000 holding samples of sizes 300 and 200 gives offsets 1000 and 1300.
        /// </summary>
        private bool GetTrackDataFromSTCOAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 8) ||
                (track == null))
            {
                return false;
            }

            byte[] dataBuffer4 = new byte[4];
            bool result = false;

            // skip version & flags
            offset += 4;

            // number of entries
            Array.Copy(dataBuffer, offset, dataBuffer4, 0, dataBuffer4.Length);
            offset += dataBuffer4.Length;
            Array.Reverse(dataBuffer4);
            uint num = BitConverter.ToUInt32(dataBuffer4, 0);

            if (dataBuffer.Length < offset + (num * dataBuffer4.Length))
            {
                return false;
            }

            if (track.SampleCount <= 0)
            {
                Array.Resize(ref track.Samples, (int)num);
            }
            else if (track.SampleCount < num)
            {
                return false;
            }

            if (dataBuffer.Length >= offset + (num * dataBuffer4.Length))
            {
                uint chunk = 0;
                // chunk holds the number of the chunk being placed. A chunk number of 0, or one
                // past the table, fails, and the 0 check also keeps sample 0 out of the branch
                // that reads Samples[i - 1].
                for (uint i = 0; i < track.SampleCount; ++i)
                {
                    if (track.Samples[i] == null)
                    {
                        track.Samples[i] = new Sample();
                    }

                    // stsc left the sample's chunk number here; a sample follows the previous one in its chunk
                    if ((track.Samples[i].ChunkOffset == 0) || (num < track.Samples[i].ChunkOffset))
                    {
                        return false;
                    }
                    else if (track.Samples[i].ChunkOffset == chunk)
                    {
                        track.Samples[i].ChunkOffset = track.Samples[i - 1].ChunkOffset + track.Samples[i - 1].SampleSize;
                        continue;
                    }

                    chunk = track.Samples[i].ChunkOffset;
                    // Chunk numbers are 1-based and entries are 4 bytes wide, so chunk 3 is read
                    // at offset + 8.
                    Array.Copy(dataBuffer, offset + ((chunk - 1) * dataBuffer4.Length), dataBuffer4, 0, dataBuffer4.Length);
                    Array.Reverse(dataBuffer4);
                    track.Samples[i].ChunkOffset = BitConverter.ToUInt32(dataBuffer4, 0);
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Reads width and height from the 32-bit tkhd layout at +76 and +80. They are 16.16
        /// fixed-point values, and taking their first two bytes keeps the integer part, so
        /// 0x07800000 gives 1920.
        /// </summary>
        private bool GetTrackDataFromTKHDAtom(byte[] dataBuffer, long offset, ref Track track)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 84) ||
                (track == null))
            {
                return false;
            }

            byte[] widthBuffer = new byte[2];
            byte[] heightBuffer = new byte[2];

            Array.Copy(dataBuffer, offset + 76, widthBuffer, 0, widthBuffer.Length);
            Array.Copy(dataBuffer, offset + 80, heightBuffer, 0, heightBuffer.Length);

            Array.Reverse(widthBuffer);
            Array.Reverse(heightBuffer);

            track.VideoSize = new Size(BitConverter.ToUInt16(widthBuffer, 0), BitConverter.ToUInt16(heightBuffer, 0));

            return true;
        }

        /// <summary>
        /// Resets CreationMilliSecondSection first, so a failed call never leaves an older value.
        /// It then reads the first 4 bytes of a "free" atom body of at least 12 bytes as a
        /// big-endian signed integer and keeps it only if it lies from 0 to 999.
        /// </summary>
        protected bool AnalyzeFREEAtom(byte[] dataBuffer, long offset, ref FileData fileData)
        {
            if ((dataBuffer == null) ||
                (offset < 0) ||
                (dataBuffer.Length < offset + 12) ||
                (fileData == null))
            {
                return false;
            }

            fileData.CreationMilliSecondSection = int.MinValue;
            uint atomSize = 0;
            long index = 0;

            if (((index = Seek(dataBuffer, offset, "free", ref atomSize)) >= 0) && (atomSize >= 12))
            {
                byte[] buffer = new byte[4];

                Array.Copy(dataBuffer, index, buffer, 0, buffer.Length);
                Array.Reverse(buffer);
                int milliSecondSection = BitConverter.ToInt32(buffer, 0);

                if ((0 <= milliSecondSection) && (milliSecondSection <= 999))
                {
                    fileData.CreationMilliSecondSection = milliSecondSection;
                    return true;
                }
            }

            return false;
        }
    }
}
