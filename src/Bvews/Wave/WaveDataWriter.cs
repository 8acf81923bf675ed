/*
 * Serializes multichannel float sample buffers into a WAVE byte stream: a RIFF header, a 16-byte
 * fmt chunk built by WaveFormat.GenerateBytes, and a data chunk of interleaved samples. The path
 * and WaveData overloads all lead into WriteWithBinaryWriter, which writes everything through one
 * BinaryWriter and hands it back. The Write overloads then flush and close that writer. Each float
 * sample is scaled, rounded and clamped into 8, 16, 24 or 32-bit PCM, or stored as 32 or 64-bit
 * IEEE float, chosen by the format tag and bit depth.
 */
using System;
using System.IO;
using System.Linq;

namespace Bvews.Wave
{
    /// <summary>
    /// WaveDataから指定されたパスに対してサンプリングレートや量子化ビット数などの情報を設定してWaveファイルを出力するためのクラスです。
    /// </summary>
    public class WaveDataWriter
    {
        /// <summary>
        /// 指定したパスにWaveDataをWaveファイルとして出力します。
        /// </summary>
        /// <param name="path">出力パス</param>
        /// <param name="waveData">出力するWaveData</param>
        public void Write(String path, WaveData waveData)
        {
            Write(path, waveData.WaveInfo, waveData.Buffers);
        }

        /// <summary>
        /// 指定したストリームにWaveDataをWaveファイルとして出力します。
        /// </summary>
        /// <param name="stream">出力ストリーム</param>
        /// <param name="waveData">出力するWaveData</param>
        public void Write(Stream stream, WaveData waveData)
        {
            Write(stream, waveData.WaveInfo, waveData.Buffers);
        }

        /// <summary>
        /// 指定したパスにサンプリングレートや量子化ビット数などの情報を設定してWaveファイルを出力します。
        /// </summary>
        /// <param name="path">出力パス</param>
        /// <param name="info">WaveInfo</param>
        /// <param name="buffers">出力する音声の波形データ</param>
        public void Write(String path, WaveInfo info, float[][] buffers)
        {
            // FileMode.Create truncates an existing file, and the stream is disposed when writing
            // ends or throws.
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Write(fs, info, buffers);
            }
        }

        /// <summary>
        /// 指定したストリームにサンプリングレートや量子化ビット数などの情報を設定してWaveファイルを出力します。
        /// </summary>
        /// <param name="stream">出力ストリーム</param>
        /// <param name="info">WaveInfo</param>
        /// <param name="buffers">出力する音声の波形データ</param>
        public void Write(Stream stream, WaveInfo info, float[][] buffers)
        {
            try
            {
                BinaryWriter bw = WriteWithBinaryWriter(stream, info, buffers);

                // Closing the BinaryWriter also closes the stream it wraps, so a stream passed to
                // this overload is closed on return.
                bw.Flush();
                bw.Close();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 指定したストリームにサンプリングレートや量子化ビット数などの情報を設定してWaveファイルを出力します。
        /// </summary>
        /// <param name="stream">出力ストリーム</param>
        /// <param name="info">WaveInfo</param>
        /// <param name="buffers">出力する音声の波形データ</param>
        /// <returns>引数に渡されたストリームを渡すBinaryWriter</returns>
        public BinaryWriter WriteWithBinaryWriter(Stream stream, WaveInfo info, float[][] buffers)
        {
            // The writer is returned open and unflushed, leaving flushing and closing to the
            // caller; every multi-byte number it writes is little-endian.
            BinaryWriter bw = new BinaryWriter(stream);

            // fmtチャンクの確保
            WaveFormat format = info.WaveFormat;

            // Reassigning Channels makes the WaveFormat setter recompute BlockAlign and
            // AverageBytesPerSecond from the current bit depth and rate, so the header carries
            // consistent values. This changes the WaveFormat object that info holds.
            short channels = format.Channels;
            format.Channels = channels;

            // buffers内の最短バッファのサンプル数*8bit単位で何ビットあるかすることで、データ部のバイト数を求める
            int samples = buffers.Min(s => s.Length);
            // Bytes per channel sample times channels times frames. For example, 2 channels × 48000
            // samples × 16 / 8 gives 192000 bytes. Extra samples in longer buffers are dropped.
            int dataSize = channels * samples * format.BitsPerSample / 8;

            // データ部のバイト数をもとにチャンクサイズを決定(4byte + 8byte + 24byte + 8byte + dataSize)
            int chunkSize = dataSize + 36;

            // The RIFF size counts everything after its own field: 4 bytes of form type, 8 + 16
            // for the fmt chunk and 8 for the data header, so a dataSize of 192000 gives 192036.
            bw.Write(info.ChunkRiff.Id);
            bw.Write(chunkSize);
            bw.Write(info.ChunkRiff.FormType);
            bw.Write(info.ChunkFmt.Id);
            // Fmt chunk size, written as a 32-bit int to match the 16 bytes GenerateBytes returns.
            bw.Write(16);
            bw.Write(format.GenerateBytes());
            bw.Write(info.ChunkData.Id);
            bw.Write(dataSize);

            // Samples are interleaved frame by frame, channel 0, 1 and so on for frame 0, then
            // frame 1; buffers[j] supplies channel j, so buffers needs at least channels arrays.
            for (int i = 0; i < samples; i++)
            {
                for (int j = 0; j < channels; j++)
                {
                    // PCMならint型、IEEE Floatならfloat型
                    switch (format.FormatTag)
                    {
                        case WaveFormatTag.Pcm:
                            switch (format.BitsPerSample)
                            {
                                case 8:
                                    WriteSampleAs8BitPcm(bw, buffers[j][i]);
                                    break;
                                case 16:
                                    WriteSampleAs16BitPcm(bw, buffers[j][i]);
                                    break;
                                case 24:
                                    WriteSampleAs24BitPcm(bw, buffers[j][i]);
                                    break;
                                case 32:
                                    WriteSampleAs32BitPcm(bw, buffers[j][i]);
                                    break;
                            }
                            break;
                        case WaveFormatTag.IeeeFloat:
                            switch (format.BitsPerSample)
                            {
                                case 32:
                                    WriteSampleAsFloat(bw, buffers[j][i]);
                                    break;
                                case 64:
                                    WriteSampleAsDouble(bw, buffers[j][i]);
                                    break;
                            }
                            break;
                    }
                }
            }

            return bw;
        }

        /// <summary>
        /// float型のサンプルを8bit PCMで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAs8BitPcm(BinaryWriter bw, float sample)
        {
            // Offset binary: 0.0 gives 128.5, truncated to 128; 1.0 gives 256.5, clamped to 255;
            // -1.0 gives 0.5, truncated to 0.
            int val = (int)(sample * 128f + 128f + 0.5);
            if (val < byte.MinValue)
            {
                bw.Write(byte.MinValue);
            }
            else if (val > byte.MaxValue)
            {
                bw.Write(byte.MaxValue);
            }
            else
            {
                bw.Write((byte)val);
            }
        }

        /// <summary>
        /// float型のサンプルを16bit PCMで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAs16BitPcm(BinaryWriter bw, float sample)
        {
            // The cast truncates toward zero, so adding 0.5 rounds positive values only. 0.5 gives
            // 16384; 1.0 gives 32768, clamped to 32767; -1.0 gives -32767.5, truncated to -32767.
            int val = (int)(sample * 32768f + 0.5);
            if (val < short.MinValue)
            {
                bw.Write(short.MinValue);
            }
            else if (val > short.MaxValue)
            {
                bw.Write(short.MaxValue);
            }
            else
            {
                bw.Write((short)val);
            }
        }

        /// <summary>
        /// float型のサンプルを24bit PCMで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAs24BitPcm(BinaryWriter bw, float sample)
        {
            // Same scheme at 2^23: 1.0 is clamped to 8388607 and -1.0 gives -8388607.
            int val = (int)(sample * 8388608f + 0.5);
            if (val < -8388608)
            {
                WriteInt24(bw, -8388608);
            }
            else if (val > 8388607)
            {
                WriteInt24(bw, 8388607);
            }
            else
            {
                WriteInt24(bw, val);
            }
        }

        private void WriteInt24(BinaryWriter bw, int sample)
        {
            // Emits three little-endian bytes: the low byte, then the next two as a short whose
            // arithmetic shift keeps the sign, so -2 is written as FE FF FF. Inputs must lie in
            // the 24-bit range so that sample >> 8 fits a short.
            byte byte1 = (byte)(sample & 0xFF);
            short byte23 = (short)(sample >> 8);

            bw.Write(byte1);
            bw.Write(byte23);
        }

        /// <summary>
        /// float型のサンプルを32bit PCMで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAs32BitPcm(BinaryWriter bw, float sample)
        {
            // Computed in double because scaling by 2^31 overruns int before the clamp; 1.0 gives
            // 2147483648.5 and is clamped to Int32.MaxValue.
            double val = sample * 2147483648.0 + 0.5;
            if (val < Int32.MinValue)
            {
                bw.Write(Int32.MinValue);
            }
            else if (val > Int32.MaxValue)
            {
                bw.Write(Int32.MaxValue);
            }
            else
            {
                bw.Write((int)val);
            }
        }

        /// <summary>
        /// float型のサンプルを32bit IEEE Floatで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAsFloat(BinaryWriter bw, float sample)
        {
            bw.Write(sample);
        }

        /// <summary>
        /// float型のサンプルを64bit IEEE Floatで書き込みます。
        /// </summary>
        /// <param name="bw">書き込み先ストリーム</param>
        /// <param name="sample">書き込むサンプル</param>
        private void WriteSampleAsDouble(BinaryWriter bw, float sample)
        {
            // Widening float to double is exact, so the stored value equals the input sample.
            bw.Write((double)sample);
        }
    }
}
