using System;

namespace Bvews.Wave
{
    /// <summary>
    /// WAVEの情報と、チャンネルごとの波形データ
    /// </summary>
    public class WaveData
    {
        /// <summary>
        /// WAVE関連の情報
        /// </summary>
        public WaveInfo WaveInfo { get; set; }

        /// <summary>
        /// チャンネルごとの波形データ
        /// </summary>
        public float[][] Buffers { get; set; }
    }
}
