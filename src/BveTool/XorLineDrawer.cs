/*
 * Marks a vertical line, a horizontal line and a free set of points on a bitmap by inverting the
 * red, green and blue of every pixel they cover, so inverting the same pixels again restores them
 * exactly. prevX, prevY and prevDrawShapePoints remember what is currently inverted. Each draw
 * call first undoes the old mark and then inverts the new one, and the delete calls only undo.
 * Because inversion commutes, a line and a shape that share pixels can be drawn and erased in any
 * order, and most calls raise Update afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BveTool
{
    class XorLineDrawer
    {
        /// <summary>
        /// Column of the currently inverted vertical line, or null when none is drawn; after a move
        /// out of range it holds that off-bitmap value.
        /// </summary>
        private int? prevX;
        private int? prevY;
        private Bitmap bitmap;
        /// <summary>
        /// Points inverted by the last DrawCustomShape, kept so the next draw or DeleteCustomShape
        /// can invert them back.
        /// </summary>
        private List<Point> prevDrawShapePoints = new List<Point>();

        public event EventHandler Update;

        public XorLineDrawer()
        {
            // A no-op handler keeps Update non-null, so Invoke is called without a null check.
            Update += new EventHandler((_, __) => { });
        }

        public Bitmap Bitmap
        {
            get { return bitmap; }
            // Replacing the bitmap keeps prevX, prevY and the shape points, so the next move or
            // delete inverts those spots on the new bitmap.
            set { bitmap = value; }
        }

        public XorLineDrawer(Bitmap bmp)
        {
            this.bitmap = bmp;
            this.Update += new EventHandler((_, __) => { });
        }

        public bool DrawVerticalLine(int pos)
        {
            if (this.bitmap == null)
            {
                return false;
            }

            // First draw: an off-bitmap position is refused with false and nothing is recorded.
            if (prevX == null)
            {
                if (pos < 0 || pos >= this.bitmap.Width)
                {
                    return false;
                }

                DrawVerticalXorLine(pos);
                prevX = pos;
                this.Update.Invoke(this, EventArgs.Empty);
                return true;
            }

            // For a move from column 10 to 15, column 15 is inverted and column 10 is inverted
            // back. A move to -3 only restores column 10 but still records -3 and returns true.
            // The same position returns false without raising Update.
            if (pos != prevX || prevX == null)
            {
                // 場所が移動
                if (pos >= 0 && pos < this.bitmap.Width)
                {
                    DrawVerticalXorLine(pos);
                }

                if (prevX != null && prevX >= 0 && prevX < this.bitmap.Width)
                {
                    DrawVerticalXorLine((int)prevX);
                }
                
                prevX = pos;
                this.Update.Invoke(this, EventArgs.Empty);
                return true;
            }
            return false;
        }

        public bool DrawHorizontalLine(int pos)
        {
            if (this.bitmap == null)
            {
                return false;
            }

            if (prevY == null)
            {
                if (pos < 0 || pos >= this.bitmap.Height)
                {
                    return false;
                }

                DrawHorizontalXorLine(pos);
                prevY = pos;
                this.Update.Invoke(this, EventArgs.Empty);
                return true;
            }

            // Mirrors the vertical case, with rows checked against Height.
            if (pos != prevY || prevY == null)
            {
                // 場所が移動
                if (pos >= 0 && pos < this.bitmap.Height)
                {
                    DrawHorizontalXorLine(pos);
                }

                if (prevY != null && prevY >= 0 && prevY < this.bitmap.Height)
                {
                    DrawHorizontalXorLine((int)prevY);
                }

                prevY = pos;
                this.Update.Invoke(this, EventArgs.Empty);
                return true;
            }

            return false;
        }

        public void DrawCustomShape(List<Point> points)
        {
            // Bitmap must be set here, since Width is read with no null check.
            int width = this.bitmap.Width;
            int height = this.bitmap.Height;
            
            // The previous shape is undone before the new one is inverted. A point listed twice is
            // inverted twice and so left unchanged, and out-of-bounds points are skipped.
            foreach(var pi in this.prevDrawShapePoints)
            {
                if(pi.X < 0 || pi.X >= width || pi.Y < 0 || pi.Y >= height)
                {
                    continue;
                }

                Color bColor = this.bitmap.GetPixel(pi.X, pi.Y);
                // 255 minus each channel is the same inversion the byte-wise ~ in the line helpers
                // does, and FromArgb with three arguments writes alpha 255.
                Color f = Color.FromArgb(255 - bColor.R, 255 - bColor.G, 255 - bColor.B);
                this.bitmap.SetPixel(pi.X, pi.Y, f);
            }
            
            foreach(var p in points)
            {
                if(p.X < 0 || p.X >= width || p.Y < 0 || p.Y >= height)
                {
                    continue;
                }

                Color bColor = bitmap.GetPixel(p.X, p.Y);
                Color f = Color.FromArgb(255 - bColor.R, 255 - bColor.G, 255 - bColor.B);
                this.bitmap.SetPixel(p.X, p.Y, f);
            }

            // A copy is kept, so later changes to the caller's list do not alter what gets undone.
            this.prevDrawShapePoints = new List<Point>(points);

            this.Update.Invoke(this, EventArgs.Empty);
        }

        public void DeleteVerticalLine()
        {
            // Only an on-bitmap line needs restoring; an off-bitmap prevX is just forgotten, and
            // Update is raised either way.
            if (prevX != null && prevX >= 0 && prevX < this.bitmap.Width)
            {
                DrawVerticalXorLine((int)prevX);
            }
            prevX = null;
            this.Update.Invoke(this, EventArgs.Empty);
        }

        public void DeleteHorizontalLine()
        {
            if (prevY != null && prevY >= 0 && prevY < this.bitmap.Height)
            {
                DrawHorizontalXorLine((int)prevY);
            }
            prevY = null;
            this.Update.Invoke(this, EventArgs.Empty);
        }

        public void DeleteCustomShape()
        {
            int width = this.bitmap.Width;
            int height = this.bitmap.Height;

            foreach (var pi in this.prevDrawShapePoints)
            {
                if (pi.X < 0 || pi.X >= width || pi.Y < 0 || pi.Y >= height)
                {
                    continue;
                }

                Color bColor = this.bitmap.GetPixel(pi.X, pi.Y);
                Color f = Color.FromArgb(255 - bColor.R, 255 - bColor.G, 255 - bColor.B);
                this.bitmap.SetPixel(pi.X, pi.Y, f);
            }

            this.prevDrawShapePoints.Clear();

            this.Update.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            // Forgets the tracked marks without touching pixels or raising Update, so pixels still
            // inverted stay that way and later calls no longer undo them.
            this.prevX = null;
            this.prevY = null;
            this.prevDrawShapePoints.Clear();
        }

        private void DrawVerticalXorLine(int pos)
        {
            // Copies the one-pixel column, locks it as 32bpp ARGB, inverts it in memory, then
            // paints it back at the same column.
            Bitmap lineBitmap = this.bitmap.Clone(new Rectangle(pos, 0, 1, this.bitmap.Height), this.bitmap.PixelFormat);
            BitmapData bitmapData = lineBitmap.LockBits(
                                                        new Rectangle(0, 0, lineBitmap.Width, lineBitmap.Height),
                                                        ImageLockMode.ReadWrite,
                                                        PixelFormat.Format32bppArgb
                                                        );

            IntPtr scan0 = bitmapData.Scan0;
            // The one-pixel-wide copy has a 4-byte stride, so pixel i starts at byte 4 * i. In
            // Format32bppArgb, bytes 0 to 2 are blue, green and red, and alpha in byte 3 is left
            // alone.
            byte[] bitmapBytes = new byte[bitmapData.Stride * lineBitmap.Height];

            Marshal.Copy(scan0, bitmapBytes, 0, bitmapBytes.Length);

            for (var i = 0; i < bitmapData.Height; i++)
            {
                bitmapBytes[4 * i] = (byte)~bitmapBytes[4 * i];
                bitmapBytes[4 * i + 1] = (byte)~bitmapBytes[4 * i + 1];
                bitmapBytes[4 * i + 2] = (byte)~bitmapBytes[4 * i + 2];
            }
            Marshal.Copy(bitmapBytes, 0, scan0, bitmapBytes.Length);

            lineBitmap.UnlockBits(bitmapData);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(lineBitmap, pos, 0, 1, lineBitmap.Height);
            }
            lineBitmap.Dispose();
        }

        private void DrawHorizontalXorLine(int pos)
        {
            // Same steps on a one-pixel row; the row's pixels lie side by side, so pixel i again
            // starts at 4 * i and the loop runs over Width.
            Bitmap lineBitmap = this.bitmap.Clone(new Rectangle(0, pos, this.bitmap.Width, 1), this.bitmap.PixelFormat);
            BitmapData bitmapData = lineBitmap.LockBits(
                                                        new Rectangle(0, 0, lineBitmap.Width, lineBitmap.Height),
                                                        ImageLockMode.ReadWrite,
                                                        PixelFormat.Format32bppArgb
                                                        );

            IntPtr scan0 = bitmapData.Scan0;
            byte[] bitmapBytes = new byte[bitmapData.Stride * lineBitmap.Height];

            // bitmapのサイズ(1pixel4byte)
            Marshal.Copy(scan0, bitmapBytes, 0, bitmapBytes.Length);

            for (var i = 0; i < bitmapData.Width; i++)
            {
                bitmapBytes[4 * i] = (byte)~bitmapBytes[4 * i];
                bitmapBytes[4 * i + 1] = (byte)~bitmapBytes[4 * i + 1];
                bitmapBytes[4 * i + 2] = (byte)~bitmapBytes[4 * i + 2];
            }
            Marshal.Copy(bitmapBytes, 0, scan0, bitmapBytes.Length);

            lineBitmap.UnlockBits(bitmapData);

            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.DrawImage(lineBitmap, 0, pos, lineBitmap.Width, 1);
            }
            lineBitmap.Dispose();
        }
    }
}
