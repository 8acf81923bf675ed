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
        private IntPtr ptr = new IntPtr(0);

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
            // Locking forces 32bpp ARGB, so the copied bytes come as B,G,R,A per pixel whatever
            // the bitmap's real format.
            this.bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

            this.ptr = bmpData.Scan0;
            // Stride can be negative for bottom-up bitmaps, so its absolute value gives the size,
            // e.g. 4*100 px rows * 50 rows = 20000 bytes.
            this.bytes = Math.Abs(bmpData.Stride) * this.bitmap.Height;
        }

        public void Lock(PixelFormat format)
        {
            Rectangle rect = new Rectangle(0, 0, this.bitmap.Width, this.bitmap.Height);
            this.bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, format);

            this.ptr = bmpData.Scan0;
            this.bytes = Math.Abs(bmpData.Stride) * this.bitmap.Height;
        }

        //Bitmap型で取れた色情報のBGRAのバイト配列を作る．
        public byte[] CopyToArray()
        {
            // Works only between Lock and UnLock; otherwise it returns null.
            if (this.bmpData == null)
                return null;
            colorValueArray = new byte[bytes];
            Marshal.Copy(this.ptr, colorValueArray, 0, this.bytes);

            return colorValueArray;
        }

        //Byte型配列をBitmap型で取れた色のBGRAのバイト配列に合わせる
        public bool CopyBack(byte[] rgbValues)
        {
            if (this.bitmap == null)
                return false;

            // rgbValues must hold at least bytes entries in the locked layout, and must be copied
            // back before UnLock to take effect.
            Marshal.Copy(rgbValues, 0, this.ptr, this.bytes);

            return true;
        }

        //ロックを解除する．
        public bool UnLock()
        {
            if (this.bitmap == null)
                return false;

            // Must follow a Lock; bmpData is what ties the unlock to that lock.
            this.bitmap.UnlockBits(this.bmpData);

            return true;
        }

        public bool SetPixel(Point point, Color color)
        {
            return true;
        }

        public bool SetPixel(List<Point> point, List<Color> color)
        {
            return true;
        }

        public Color GetPixel(Point point)
        {
            return Color.Black;
        }

        public bool InvertPixel(Point point)
        {
            return true;
        }

        public bool InvertPixel(List<Point> point)
        {
            return true;
        }

        public void BitmapDispose()
        {
            // Disposes the wrapped bitmap itself, which other holders may still be using; Width
            // and Height then throw.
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
