/*
 * Parses MP4 data held in memory to expose the H.264 video track's timing, frame count, SPS/PPS
 * and per-sample frame bytes. AnalyzeMoov must run first: it locates the moov box, fills a
 * FileData through AnalyzeTRAKAtom and, when that succeeds, AnalyzeFREEAtom, and on success keeps
 * its own copy of the whole buffer. Every property and both Get methods then read from that stored
 * FileData and return 0, DateTime.MinValue or false while it is null. AnalyzeMoof and IsMdat work
 * on whatever buffer they receive, independent of that state. Dispose releases the stored
 * FileData, after which the object behaves as if nothing had been analyzed.
 */
namespace Selnevel.Common.Tools
{
    using System;
    using System.Text;

    /// <summary>
    /// mp4ファイルからH264の動画データとSPSとPPSを抽出するdllです(mdat部込みのbyte配列を渡し、そこから抽出)。
    /// </summary>
    public class H264DataExtractor : H264DataExtractorBase
    {
        /// <summary>
        /// 動画データ情報
        /// </summary>
        private FileData h264Data;

        /// <summary>
        /// mp4ファイル(mdat部分を含む必要あり)からH264ダウンロードに必要となる情報を取得する
        /// </summary>
        /// <param name="dataBuffer">mp4ファイルのbyte配列、mdat部分を含む必要あり(吸い出し量だと足りない)filesize以下の値を指定できるが、moovatomまで到達できなかった場合はresult=falseになる</param>
        /// <returns>成功したかどうか</returns>
        public bool AnalyzeMoov(byte[] dataBuffer)
        {
            // A null buffer returns false before anything is allocated, leaving any FileData from
            // an earlier call in place.
            if (dataBuffer == null)
            {
                return false;
            }

            // A fresh FileData is created for each call; the finally block either completes it or
            // disposes it, so h264Data is non-null afterwards only on success.
            h264Data = new FileData();

            bool result = false;
            try
            {
                long seek = 0;

                // The search starts at offset 0; a negative position means no moov box, so result
                // stays false and the finally block discards the FileData.
                seek = this.Seek(dataBuffer, 0, "moov");

                if (seek >= 0)
                {
                    result = this.AnalyzeTRAKAtom(dataBuffer, seek, ref this.h264Data);
                    if (result)
                    {
                        // The outcome of this call is not checked, so success rests only on the
                        // track analysis.
                        this.AnalyzeFREEAtom(dataBuffer, seek, ref this.h264Data);
                    }
                }
            }
            catch
            {
                // 吸い上げに失敗しました
            }
            finally
            {
                // Any exception from the analysis arrives here with result still false. The full
                // buffer is copied rather than referenced because GetVideoFrame later reads frames
                // by absolute offset into it, and a reference would let later changes to the
                // caller's array alter those frames.
                if (result)
                {
                    this.h264Data.Data = new byte[dataBuffer.Length];
                    dataBuffer.CopyTo(this.h264Data.Data, 0);
                }
                else
                {
                    if (this.h264Data != null)
                    {
                        this.h264Data.Dispose();
                        this.h264Data = null;
                    }
                }
            }

            // Success is reported by whether a FileData survived the finally block.
            return (this.h264Data != null) ? true : false;
        }

        /// <summary>
        /// moofのサンプル数を取得する 
        /// </summary>
        /// <param name="dataBuffer">moof</param>
        /// <param name="sampleCount">サンプル数</param>
        /// <returns>成功したかどうか</returns>
        public bool AnalyzeMoof(byte[] dataBuffer, ref uint sampleCount)
        {
            // Reset first so that every false return leaves the count at zero.
            sampleCount = 0;

            if (dataBuffer == null)
            {
                return false;
            }

            long seek = 0;
            byte[] readBuffer = new byte[4];

            // The traf and trun searches below start from this position, so they are found only at
            // or after the moof match.
            seek = this.Seek(dataBuffer, 0, "moof");
            if (seek < 0)
            {
                return false;
            }

            // The first four bytes are read as a big-endian 32-bit box size and must equal the
            // buffer length, so the buffer must be exactly one box; Array.Reverse puts the bytes
            // in the order BitConverter reads on a little-endian machine. For example 00 00 01 20
            // gives 288, accepted only for a 288-byte array.
            Array.Copy(dataBuffer, 0, readBuffer, 0, readBuffer.Length);
            Array.Reverse(readBuffer);
            if (dataBuffer.Length != BitConverter.ToInt32(readBuffer, 0))
            {
                return false;
            }

            seek = this.Seek(dataBuffer, seek, "traf");
            if (seek < 0)
            {
                return false;
            }

            seek = this.Seek(dataBuffer, seek, "trun");
            if (seek < 0)
            {
                return false;
            }

            // The sample count is the big-endian 32-bit value four bytes past the position Seek
            // returned for trun, reversed the same way as the size above.
            Array.Copy(dataBuffer, seek + 4, readBuffer, 0, readBuffer.Length);
            Array.Reverse(readBuffer);
            sampleCount = BitConverter.ToUInt32(readBuffer, 0);

            return true;
        }

        /// <summary>
        /// mdat部かどうかを判定する
        /// </summary>
        /// <param name="dataBuffer">mdat候補部</param>
        /// <returns>判定結果</returns>
        public bool IsMdat(byte[] dataBuffer)
        {
            // True when "mdat" occurs anywhere in a non-null buffer.
            return (dataBuffer != null) && (this.Seek(dataBuffer, 0, "mdat") >= 0) ? true : false;
        }

        /// <summary>
        /// Disposeメソッドをオーバーライドすることにより、GCのタイミング関係なく良きに計らってくれる
        /// </summary>
        public override void Dispose()
        {
            // After this, every property and Get method falls back to its empty result until
            // AnalyzeMoov succeeds again.
            if (this.h264Data != null)
            {
                this.h264Data.Dispose();
                this.h264Data = null;
            }
        }

        /// <summary>
        /// ビデオトラックのタイムスケール
        /// </summary>
        public uint VideoTimeScale
        {
            get
            {
                if (this.h264Data != null)
                {
                    // TimeScale is the number of units per second used by Duration and by each
                    // sample's Delta.
                    return this.h264Data.Tracks[(int)FileData.TrackType.Video].TimeScale;
                }

                return 0;
            }
        }

        /// <summary>
        /// ビデオトラックのデュレーション
        /// </summary>
        public uint VideoDuration
        {
            get
            {
                if (this.h264Data != null)
                {
                    // Returned in TimeScale units, not seconds; VideoEndTime does the conversion.
                    return this.h264Data.Tracks[(int)FileData.TrackType.Video].Duration;
                }

                return 0;
            }
        }

        /// <summary>
        /// ビデオの開始時刻
        /// </summary>
        public DateTime VideoStartTime
        {
            get
            {
                if (this.h264Data != null)
                {
                    DateTime time = this.h264Data.Tracks[(int)FileData.TrackType.Video].CreationTime;
                    // int.MinValue marks that no millisecond part was recorded, so the track's
                    // creation time is used unchanged.
                    if (this.h264Data.CreationMilliSecondSection != int.MinValue)
                    {
                        time = time.AddMilliseconds(this.h264Data.CreationMilliSecondSection);
                    }

                    return time;
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// ビデオの終了時刻 VideoStartTime+Duration
        /// TimeScaleで割らないと駄目なので注意
        /// </summary>
        public DateTime VideoEndTime
        {
            get
            {
                if (this.h264Data != null)
                {
                    Track track = this.h264Data.Tracks[(int)FileData.TrackType.Video];
                    // Duration divided by TimeScale gives seconds; for example Duration 900000 at
                    // TimeScale 90000 adds 10 s to VideoStartTime, millisecond part included.
                    return this.VideoStartTime.AddSeconds((double)track.Duration / track.TimeScale);
                }

                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// 1ファイルに記録されている映像ブロック数
        /// </summary>
        public uint TotalVideoBlockCount
        {
            get
            {
                if (this.h264Data != null)
                {
                    Track track = this.h264Data.Tracks[(int)FileData.TrackType.Video];
                    // Blocks are counted as the key frames of the video track.
                    return track.KeyFrameCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// 1ファイルに記録されている映像フレーム数
        /// </summary>
        public uint TotalVideoFrameCount
        {
            get
            {
                if (this.h264Data != null)
                {
                    return this.h264Data.Tracks[(int)FileData.TrackType.Video].SampleCount;
                }

                return 0;
            }
        }

        /// <summary>
        /// SPSとPPSを取得する
        /// </summary>
        /// <param name="sps">SPSがはいる配列</param>
        /// <param name="pps">PPSがはいる配列</param>
        /// <returns>SPSとSPSが探せたかどうかを返す</returns>
        public bool GetSPSPPS(out byte[] sps, out byte[] pps)
        {
            sps = null;
            pps = null;

            // nullチェック
            if ((this.h264Data == null) || (this.h264Data.Data == null) || (this.h264Data.Tracks == null) || (this.h264Data.Tracks.Length <= 0) || (this.h264Data.Tracks[(int)FileData.TrackType.Video] == null) || (this.h264Data.Tracks[(int)FileData.TrackType.Video].CodecInformations.Count <= 0))
            {
                return false;
            }

            // Only the first codec-information entry is searched, whatever entries the samples
            // refer to.
            byte[] sample0 = this.h264Data.Tracks[(int)FileData.TrackType.Video].CodecInformations[0];
            // i is taken as the start of a box whose 4-byte size precedes its type; the bound
            // keeps the type bytes at i+4 to i+7 inside the array.
            for (uint i = 0; i + 7 < sample0.LongLength; i++)
            {
                byte[] check = new byte[4];
                Array.Copy(sample0, i + 4, check, 0, check.Length);
                if (Encoding.ASCII.GetString(check) == "avcC")
                {
                    // Scanning starts just past the avcC size and type. A byte 0x67 or 0x68 is
                    // taken as the header of an SPS (NAL type 7) or PPS (NAL type 8), and the two
                    // bytes before it as its big-endian 16-bit length, which includes the header
                    // byte.
                    for (i += 8; i < sample0.LongLength; i++)
                    {
                        if ((i - 2) < 0)
                        {
                            continue;
                        }

                        if (sample0[i] == 0x67)
                        {
                            // The two length bytes are swapped for BitConverter; for example 00 19
                            // 67 gives a 25-byte SPS starting at the 0x67.
                            sps = new byte[BitConverter.ToUInt16(new byte[] { sample0[i - 1], sample0[i - 2] }, 0)];

                            // A length running past the end of the entry fails the whole call
                            // instead of copying a partial unit.
                            if (i + sps.LongLength <= sample0.LongLength)
                            {
                                Array.Copy(sample0, i, sps, 0, sps.LongLength);
                                // Moves to the unit's last byte so the loop's increment resumes
                                // right after it, skipping bytes inside the unit that could look
                                // like a header.
                                i += (uint)sps.LongLength - 1;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else if (sample0[i] == 0x68)
                        {
                            pps = new byte[BitConverter.ToUInt16(new byte[] { sample0[i - 1], sample0[i - 2] }, 0)];

                            if (i + pps.LongLength <= sample0.LongLength)
                            {
                                Array.Copy(sample0, i, pps, 0, pps.LongLength);
                                i += (uint)pps.LongLength - 1;
                            }
                            else
                            {
                                return false;
                            }
                        }

                        // Returns as soon as both arrays are set; a second SPS met before any PPS
                        // would replace the first.
                        if ((sps != null) && (pps != null))
                        {
                            return true;
                        }
                    }

                    // Only the first avcC match is examined; if it lacks either unit the search
                    // ends with false.
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// mp4ファイルから動画フレームを配列にして取得する。mdat部が必要。
        /// </summary>
        /// <param name="videoFrames">動画フレームの情報</param>
        /// <returns>成功したかどうか</returns>
        public bool GetVideoFrame(out Frame[] videoFrames)
        {
            // Stays null on every false return.
            videoFrames = null;

            // nullチェック
            if ((this.h264Data == null) || (this.h264Data.Data == null) || (this.h264Data.Tracks == null) || (this.h264Data.Tracks.Length <= 0) || (this.h264Data.Tracks[(int)FileData.TrackType.Video] == null) || (this.h264Data.Tracks[(int)FileData.TrackType.Video].Samples == null))
            {
                return false;
            }

            Track track = this.h264Data.Tracks[(int)FileData.TrackType.Video];
            Sample[] samples = track.Samples;

            // Frame times start at VideoStartTime, millisecond part included, and advance by each
            // frame's duration.
            DateTime frameTime = this.VideoStartTime;

            // One slot per SampleCount; a null sample leaves its slot null and does not advance
            // the frame time.
            videoFrames = new Frame[track.SampleCount];

            for (int i = 0; i < track.SampleCount; i++)
            {
                if (samples[i] != null)
                {
                    // Delta is in TimeScale units; for example Delta 3003 at TimeScale 90000 gives
                    // about 33.367 ms.
                    double frameDur = (double)samples[i].Delta / track.TimeScale * 1000.0;

                    // Codec information is chosen by the sample's SampleDescriptionIndex and
                    // cloned so each frame owns its own array.
                    videoFrames[i] = new Frame()
                    {
                        Data = new byte[samples[i].SampleSize],
                        Time = frameTime,
                        Duration = frameDur,
                        IsKeyFrame = samples[i].IsKeyFrame,
                        CodecInformation = (byte[])track.CodecInformations[samples[i].SampleDescriptionIndex].Clone()
                    };

                    // ChunkOffset is an absolute position in the buffer copied by AnalyzeMoov, and
                    // SampleSize bytes are taken from there.
                    Array.Copy(this.h264Data.Data, samples[i].ChunkOffset, videoFrames[i].Data, 0, videoFrames[i].Data.LongLength);

                    // The duration is rounded to whole ticks before adding; 33.3667 ms becomes
                    // 333667 ticks.
                    frameTime = frameTime.AddTicks((long)Math.Round(frameDur * TimeSpan.TicksPerMillisecond));
                }
            }

            return true;
        }
    }
}
