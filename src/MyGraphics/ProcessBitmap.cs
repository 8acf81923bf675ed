/*
 * Gives fast pixel access to a Bitmap by locking its bits, copying them into a managed byte array,
 * editing that array and copying it back. The needed order is Lock, CopyToArray, pixel edits,
 * CopyBack, UnLock. SetPixel, GetPixel and InvertPixel change only the array until CopyBack writes
 * it into the bitmap. Pixel addressing assumes four bytes per pixel in B, G, R, A order, which
 * matches the default 32bpp ARGB lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;


namespace MyGraphics
{
    //Bitmapクラスの基本操作クラス．16,24,32Bit対応
    //SetPixel・GetPixelがとても重いのでそれを簡単に操作するクラス
    public class ProcessBitmap
    {
        private Bitmap bitmap = null;

        private BitmapData bmpData = null;
        /// <summary>
        /// Start of the locked pixel data, valid only between Lock and UnLock.
        /// </summary>
        private IntPtr ptr = new IntPtr(0);

        /// <summary>
        /// Total size of the locked data, including any row padding.
        /// </summary>
        private int bytes = 0;

        private byte[] colorValueArray;
        
        //コンストラクタ,Bitmap型のインスタンスを引数にとる
        public ProcessBitmap(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        //Bitmapをロックする関数，引数がなければ32bitの形式でロックする
        //後の処理はほぼ同じ
        public void Lock()
        {
            Rectangle rect = new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height);
            this.bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            this.ptr = bmpData.Scan0;
            // Stride is negative for bottom-up bitmaps, hence Abs. Example: 100 px wide at 32bpp
            // gives stride 400, so 100 rows give 40000 bytes.
            this.bytes = Math.Abs(bmpData.Stride) * this.bitmap.Height;
        }

        public void Lock(PixelFormat format)
        {
            Rectangle rect = new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height);
            // The pixel methods index four bytes per pixel, so after a lock in a 16- or 24-bit
            // format their offsets do not line up with real pixels.
            this.bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, format);

            this.ptr = bmpData.Scan0;
            this.bytes = Math.Abs(bmpData.Stride) * this.bitmap.Height;
        }

        //Bitmap型で取れた色情報のBGRAのバイト配列を作る．
        public byte[] CopyToArray()
        {
            if (this.bmpData == null)
                return null;
            // A new array is made on each call and replaces the old one, so edits made before a
            // second copy are dropped.
            colorValueArray = new byte[bytes];
            Marshal.Copy(this.ptr, colorValueArray, 0, this.bytes);

            return colorValueArray;
        }

        //Byte型配列をBitmap型で取れた色のBGRAのバイト配列に合わせる
        public bool CopyBack(byte[] rgbValues)
        {
            if (this.bitmap == null || this.bmpData == null)
                return false;

            // Copies exactly bytes bytes out of rgbValues, so the array must be at least that
            // long; the array from CopyToArray fits.
            Marshal.Copy(rgbValues, 0, this.ptr, this.bytes);

            return true;
        }

        //ロックを解除する．
        public bool UnLock()
        {
            if (this.bitmap == null || this.bmpData == null)
                return false;

            // Must follow a Lock; bmpData is what ties the unlock to that lock, and it is
            // cleared so that copies after the unlock do nothing.
            this.bitmap.UnlockBits(this.bmpData);
            this.bmpData = null;

            return true;
        }

        //CopyToArrayで取った配列上の画素の位置．配列がないか画素が範囲外なら-1
        private int GetIndex(Point point)
        {
            if (this.colorValueArray == null || point.X < 0 || point.X >= this.bitmap.Width || point.Y < 0 || point.Y >= this.bitmap.Height)
                return -1;
            // Array length divided by height is the stride. Example: stride 400 and point (2,3)
            // give 3*400 + 2*4 = 1208.
            return point.Y * (this.colorValueArray.Length / this.bitmap.Height) + point.X * 4;
        }

        public bool SetPixel(Point point, Color color)
        {
            int i = GetIndex(point);
            if (i < 0)
                return false;
            colorValueArray[i] = color.B;
            colorValueArray[i + 1] = color.G;
            colorValueArray[i + 2] = color.R;
            colorValueArray[i + 3] = color.A;
            return true;
        }

        public bool SetPixel(List<Point> point, List<Color> color)
        {
            bool result = true;
            for (int i = 0; i < point.Count; i++)
                result &= SetPixel(point[i], color[i]);
            return result;
        }

        public Color GetPixel(Point point)
        {
            int i = GetIndex(point);
            if (i >= 0)
                return Color.FromArgb(colorValueArray[i + 3], colorValueArray[i + 2], colorValueArray[i + 1], colorValueArray[i]);
            // Out-of-range points, or no copied array, read as opaque black instead of failing.
            return Color.Black;
        }

        public bool InvertPixel(Point point)
        {
            // Inverts B, G and R and leaves alpha as it is.
            int i = GetIndex(point);
            if (i < 0)
                return false;
            for (int j = i; j < i + 3; j++)
                colorValueArray[j] = (byte)~colorValueArray[j];
            return true;
        }

        public bool InvertPixel(List<Point> point)
        {
            bool result = true;
            foreach (Point p in point)
                result &= InvertPixel(p);
            return result;
        }

        public void BitmapDispose()
        {
            // Disposes the Bitmap passed to the constructor, so the caller's object can no longer
            // be used.
            this.bitmap.Dispose();
            this.bmpData = null;
        }

        public int Width
        {
            get
            {
                return this.bitmap.Width;
            }
        }

        public int Height
        {
            get
            {
                return this.bitmap.Height;
            }
        }
    }
}
