/*
 * Describes a WAVE fmt chunk and serializes it. WaveFormatTag holds the two format codes this code
 * handles, 1 for PCM and 3 for IEEE float. WaveFormat keeps BlockAlign and AverageBytesPerSecond
 * derived: setting Channels or BitsPerSample recomputes both, and setting SampleRate recomputes
 * the byte rate. So the last of these assignments decides the stored values. GenerateBytes lays
 * the six fields out in fmt-body order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bvews.Wave
{
    /// <summary>
    /// WAVEファイル標準のフォーマット識別子を表す列挙型です。
    /// </summary>
    public enum WaveFormatTag
    {
        /// <summary>
        /// PCM
        /// </summary>
        Pcm = 0x0001,

        /// <summary>
        /// IEEE浮動小数点型
        /// </summary>
        IeeeFloat = 0x0003,
    }

    /// <summary>
    /// WAVEファイルのフォーマット情報を保持するクラスです。
    /// </summary>
    public class WaveFormat
    {
        #region Fields
        /// <summary>
        /// チャンネル数
        /// </summary>
        private short channels;

        /// <summary>
        /// サンプリングレート
        /// </summary>
        private int sampleRate;

        /// <summary>
        /// 平均バイト／秒
        /// </summary>
        private int averageBytesPerSecond;

        /// <summary>
        /// ブロックアライン値
        /// </summary>
        private short blockAlign;

        /// <summary>
        /// サンプルあたりのビット数
        /// </summary>
        private short bitsPerSample;
        #endregion

        /// <summary>
        /// Initializes a new instance of the WaveFormat class.
        /// </summary>
        public WaveFormat()
        {
            // Channels is set while bitsPerSample is still 0, giving a block align of 0. Only
            // BitsPerSample, assigned last, yields the final block align of 2 and 96000 bytes per
            // second.
            this.FormatTag = WaveFormatTag.Pcm;
            this.Channels = 1;
            this.SampleRate = 48000;
            this.BitsPerSample = 16;
        }

        /// <summary>
        /// フォーマット識別子
        /// </summary>
        public WaveFormatTag FormatTag { get; set; }

        /// <summary>
        /// チャンネル数
        /// </summary>
        public short Channels
        {
            get { return this.channels; }
            set
            {
                this.channels = value;
                // Whole bytes per sample times channels; integer division turns 12 bits into 1
                // byte and anything under 8 bits into 0.
                this.blockAlign = (short)((this.bitsPerSample / 8) * this.channels);
                this.averageBytesPerSecond = this.sampleRate * this.blockAlign;
            }
        }

        /// <summary>
        /// サンプリングレート
        /// </summary>
        public int SampleRate
        {
            get { return this.sampleRate; }
            set
            {
                this.sampleRate = value;
                this.averageBytesPerSecond = this.sampleRate * this.blockAlign;
            }
        }

        /// <summary>
        /// 平均バイト／秒
        /// </summary>
        public int AverageBytesPerSecond
        {
            get { return this.averageBytesPerSecond; }
            // A value set here lasts only until Channels, SampleRate or BitsPerSample is next
            // assigned.
            set { this.averageBytesPerSecond = value; }
        }

        /// <summary>
        /// ブロックアライン値
        /// </summary>
        public short BlockAlign
        {
            get { return this.blockAlign; }
            // A value set here lasts only until Channels or BitsPerSample is next assigned.
            set { this.blockAlign = value; }
        }

        /// <summary>
        /// サンプルあたりのビット数
        /// </summary>
        public short BitsPerSample
        {
            get { return this.bitsPerSample; }
            set
            {
                this.bitsPerSample = value;
                this.blockAlign = (short)((this.bitsPerSample / 8) * this.channels);
                this.averageBytesPerSecond = this.sampleRate * this.blockAlign;
            }
        }

        /// <summary>
        /// WaveFormatから16Byteのデータを生成します。
        /// </summary>
        /// <returns>生成したデータ</returns>
        public byte[] GenerateBytes()
        {
            List<byte> data = new List<byte>();
            // Two bytes of tag, two of channels, four of rate, four of byte rate, two of block
            // align and two of bits make 16 bytes, in the machine byte order that BitConverter
            // uses.
            data.AddRange(BitConverter.GetBytes((short)this.FormatTag));
            data.AddRange(BitConverter.GetBytes((ushort)this.Channels));
            data.AddRange(BitConverter.GetBytes((uint)this.SampleRate));
            data.AddRange(BitConverter.GetBytes((uint)this.AverageBytesPerSecond));
            data.AddRange(BitConverter.GetBytes((ushort)this.BlockAlign));
            data.AddRange(BitConverter.GetBytes((ushort)this.BitsPerSample));
            return data.ToArray();
        }
    }
}
