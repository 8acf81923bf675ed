using System;
using System.Text;

namespace Bvews.Wave
{
    /// <summary>
    /// RIFFチャンクのヘッダ情報
    /// </summary>
    public class RiffChunk
    {
        /// <summary>
        /// チャンクID (4byte)
        /// </summary>
        public byte[] Id { get; set; }

        /// <summary>
        /// フォームタイプ (4byte)
        /// </summary>
        public byte[] FormType { get; set; }

        /// <summary>
        /// チャンクのサイズ
        /// </summary>
        public uint Size { get; set; }

        /// <summary>
        /// チャンク本体の開始位置
        /// </summary>
        public long Position { get; set; }

        /// <summary>
        /// 4文字のASCII文字列からチャンクIDを設定します。
        /// </summary>
        public void SetId(String id)
        {
            Id = Encoding.ASCII.GetBytes(id);
        }

        /// <summary>
        /// 4文字のASCII文字列からフォームタイプを設定します。
        /// </summary>
        public void SetFormType(String formType)
        {
            FormType = Encoding.ASCII.GetBytes(formType);
        }

        /// <summary>
        /// チャンクIDが指定した文字列と等しいか
        /// </summary>
        public bool IsIdEqual(String id)
        {
            return Id != null && Encoding.ASCII.GetString(Id) == id;
        }

        /// <summary>
        /// フォームタイプが指定した文字列と等しいか
        /// </summary>
        public bool IsFormTypeEqual(String formType)
        {
            return FormType != null && Encoding.ASCII.GetString(FormType) == formType;
        }
    }
}
