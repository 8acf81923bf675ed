/*
 * Holds the RIFF, fmt and data chunk headers and the format of a WAVE file, either filled with
 * defaults for writing or read from disk. Loading walks the file chunk by chunk. GetChunk reads
 * each 8-byte header and leaves the stream at the chunk body. The fmt body is parsed into a
 * WaveFormat, the data chunk is only located, and other chunks are skipped. IsLoadSuccessful ends
 * true only when both fmt and data chunks were found.
 */
using System;
using System.IO;

namespace Bvews.Wave
{
    /// <summary>
    /// WAVE関連の情報
    /// </summary>
    public class WaveInfo
    {
        #region Constructor
        /// <summary>
        /// WaveInfoクラスのインスタンスを初期化します。
        /// </summary>
        public WaveInfo()
        {
            ChunkRiff = new RiffChunk();
            ChunkRiff.SetId("RIFF");
            ChunkRiff.SetFormType("WAVE");
            ChunkFmt = new RiffChunk();
            ChunkFmt.SetId("fmt ");
            ChunkData = new RiffChunk();
            ChunkData.SetId("data");
            WaveFormat = new WaveFormat();
            // Default instances report success without any file.
            IsLoadSuccessful = true;
        }

        /// <summary>
        /// 指定したパスのwaveファイルを読み込みます。
        /// </summary>
        /// <param name="path">読み込むパス</param>
        public WaveInfo(String path)
        {
            IsLoadSuccessful = false;
            Path = null;
            FileStream fs = null;
            try
            {
                ChunkRiff = new RiffChunk();
                ChunkFmt = null;
                ChunkData = null;

                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                using (BinaryReader br = new BinaryReader(fs))
                {
                    ChunkRiff = GetChunk(fs, br);
                    /* チャンクは"RIFF"ではない */
                    if (!ChunkRiff.IsIdEqual("RIFF") || !ChunkRiff.IsFormTypeEqual("WAVE"))
                    {
                        // Non-WAVE input throws here; the catch below clears the state and
                        // rethrows.
                        throw new ArgumentException();
                    }
                    // Skips the four-byte form type that GetChunk peeked, so the loop starts at
                    // the first sub-chunk header.
                    fs.Position += 4;

                    while (br.PeekChar() != -1)
                    {
                        RiffChunk chunk = GetChunk(fs, br);

                        if (chunk.IsIdEqual("fmt "))
                        {
                            ChunkFmt = chunk;

                            WaveFormat wf = new WaveFormat();
                            ushort formatTag = br.ReadUInt16();

                            // WAVE_FORMAT_EXTENSIBLE keeps the real format tag in the first two
                            // bytes of its sub-format GUID, at offset 24 of the fmt body.
                            if (formatTag == 0xFFFE)
                            {
                                // Jumps to the sub-format field, then back to offset 2, so the
                                // reads below continue with the channel count.
                                fs.Position = chunk.Position + 24;
                                wf.FormatTag = (WaveFormatTag)br.ReadUInt16();
                                fs.Position = chunk.Position + 2;
                            }
                            else
                            {
                                wf.FormatTag = (WaveFormatTag)formatTag;
                            }

                            // BitsPerSample is assigned last and its setter recomputes BlockAlign
                            // and AverageBytesPerSecond, replacing the values read for those two.
                            // For 2 channels of 16 bits at 44100 Hz they become 4 and 176400.
                            wf.Channels = (short)br.ReadUInt16();
                            wf.SampleRate = (int)br.ReadUInt32();
                            wf.AverageBytesPerSecond = (int)br.ReadUInt32();
                            wf.BlockAlign = (short)br.ReadUInt16();
                            wf.BitsPerSample = (short)br.ReadUInt16();

                            this.WaveFormat = wf;
                        }
                        else if (chunk.IsIdEqual("data"))
                        {
                            ChunkData = chunk;
                        }

                        // 次のチャンクへシーク。奇数サイズのチャンクの後には1byteのパディングがある
                        fs.Seek(chunk.Position + chunk.Size + (chunk.Size & 1), SeekOrigin.Begin);
                    }

                    // Without an fmt chunk, this constructor leaves WaveFormat null.
                    IsLoadSuccessful = (ChunkRiff != null) && (ChunkFmt != null) && (ChunkData != null);

                    // The path is recorded even when a chunk is missing and IsLoadSuccessful is
                    // false.
                    Path = path;
                }
            }
            catch
            {
                IsLoadSuccessful = false;
                Path = null;
                throw;
            }
            finally
            {
                // ファイルストリームを閉じる
                if (fs != null)
                {
                    fs.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// RIFFチャンク
        /// </summary>
        public RiffChunk ChunkRiff { get; private set; }

        /// <summary>
        /// fmtチャンク
        /// </summary>
        public RiffChunk ChunkFmt { get; private set; }

        /// <summary>
        /// dataチャンク
        /// </summary>        
        public RiffChunk ChunkData { get; private set; }

        /// <summary>
        /// 音声データのフォーマット情報
        /// </summary>
        public WaveFormat WaveFormat { get; private set; }

        /// <summary>
        /// 読み込みに成功したか
        /// </summary>
        public bool IsLoadSuccessful { get; private set; }

        /// <summary>
        /// ロードしたパス
        /// </summary>
        public String Path { get; private set; }

        /// <summary>
        /// フォーマット情報を設定します。
        /// </summary>
        /// <param name="waveFormat">適用するフォーマット</param>
        public void SetWaveFormat(WaveFormat waveFormat)
        {
            // Stores the reference, so later changes to that object, such as WaveDataWriter
            // reassigning Channels, show up in this instance.
            this.WaveFormat = waveFormat;
        }

        /// <summary>
        /// 指定したストリームからチャンクを取得します。
        /// </summary>
        /// <param name="fs">読み込むファイルストリーム</param>
        /// <param name="br">使用するバイナリリーダー</param>
        /// <returns>取得したチャンク</returns>
        private static RiffChunk GetChunk(FileStream fs, BinaryReader br)
        {
            // Position is taken right after the 8-byte header, so it marks the body start, and
            // Size counts body bytes only; a header at offset 12 gives Position 20.
            RiffChunk chunk = new RiffChunk();

            chunk.Id = br.ReadBytes(4);
            chunk.Size = br.ReadUInt32();
            chunk.Position = fs.Position;

            if (chunk.Size >= 4)
            {
                // Every chunk of 4 or more bytes gets its first four body bytes stored as
                // FormType. The seek back leaves the stream at the body start, so callers read the
                // body from its beginning.
                chunk.FormType = br.ReadBytes(4);
                fs.Position -= 4;
            }

            return chunk;
        }
    }
}
