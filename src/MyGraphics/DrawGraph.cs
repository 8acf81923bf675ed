/*
 * Renders a line graph onto a bitmap through one Graphics object whose transform flips the y axis,
 * putting the origin at the bottom-left. Data values become pixels through rateX = width / maxX
 * and rateY = height / maxY. Two separate data sets exist. Pixel arrays added with AddCurve and
 * AddPoints are drawn by Draw. Value lists set through CurveSetPointsX/Y and CursorPointsX/Y are
 * drawn by NewDraw, which converts them at the current rates on every call. Each redraw and each
 * cursor-line update raises RefleshImage so the owner can repaint. DrawCursorLine inverts a pixel
 * column in place and depends on the last redraw to reset its tracking.
 */
using System;
using System.Collections.Generic;

namespace MyGraphics
{
    class DrawGraph
    {
        public event EventHandler RefleshImage;

        /// <summary>
        /// Setting this replaces only the field; g still draws onto the bitmap it was created from,
        /// and width and height keep their values.
        /// </summary>
        public System.Drawing.Bitmap Bitmap { get { return bitmap; } set { bitmap = value; } }
        /// <summary>
        /// Setting Width or Height does not recompute rateX or rateY; ChangeSize is the path that
        /// keeps all of them consistent.
        /// </summary>
        public int Width { get { return width; } set { width = value; } }
        public int Height { get { return height; } set { height = value; } }
        public double RateX { get { return rateX; } }
        public double RateY { get { return rateY; } }

        public List<System.Drawing.Pen> CurvePens { get { return curvePens; } set { curvePens = value; } }
        public List<List<double>> CurveSetPointsX { get { return curveSetPointsX; } set { curveSetPointsX = value; } }
        public List<List<double>> CurveSetPointsY { get { return curveSetPointsY; } set { curveSetPointsY = value; } }

        public List<double> CursorPointsX { get { return cursorPointsX; } set { cursorPointsX = value; } }
        public List<double> CursorPointsY { get { return cursorPointsY; } set { cursorPointsY = value; } }
        public bool AntiAliasing
        {
            get
            {
                return antiAliasing;
            }
            set
            {
                // The smoothing mode is applied only to the current Graphics. ChangeSize creates a
                // new Graphics, which starts with default smoothing even while this flag stays
                // true.
                antiAliasing = value;
                if (antiAliasing)
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                }
                else
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
                }
            }
        }

        public DrawGraph(System.Drawing.Bitmap bmp)
        {
            points = new List<System.Drawing.PointF[]>();
            cursors = new List<System.Drawing.PointF[]>();
            curvePens = new List<System.Drawing.Pen>();
            cursorPens = new List<System.Drawing.Pen>();
            multiCurvePens = new List<List<System.Drawing.Pen>>();

            curveSetPointsX = new List<List<double>>();
            curveSetPointsY = new List<List<double>>();
            cursorPointsX = new List<double>();
            cursorPointsY = new List<double>();

            bitmap = bmp;
            // Every drawing method writes through this one Graphics, so its transform decides
            // where all curves and the grid land.
            g = System.Drawing.Graphics.FromImage(bitmap);
            width = bitmap.Width;
            height = bitmap.Height;

            maxX = 160; maxY = 4;
            intervalX = 10; intervalY = 1;
            // Width is an int and maxX a double, so this is floating division. Example: 320 px /
            // 160 = 2 px per x unit, and 400 px / 4 = 100 px per y unit.
            rateX = width / maxX;
            rateY = height / maxY;

            cursorSize = 3;
            bgColor = System.Drawing.Color.Black;
            gridColor = System.Drawing.Color.FromArgb(64, 64, 64);
            fontColor = System.Drawing.Color.FromArgb(96, 96, 96);
            cursorColor = System.Drawing.Color.White;

            enableGrid = true;
            enableNums = true;

            enableCurves = true;
            enableCursors = true;

            // An empty subscriber keeps RefleshImage non-null, so Draw and DrawCursorLine can
            // raise it without a null check.
            RefleshImage += (sender, e) => { };

            graphicsTransform();
        }

        public void ChangeSize(int w, int h)
        {
            // Only the Graphics is disposed. The new Bitmap replaces the one passed to the
            // constructor, so callers must read Bitmap again after resizing.
            g.Dispose();
            bitmap = new System.Drawing.Bitmap(w, h);
            g = System.Drawing.Graphics.FromImage(bitmap);

            List<System.Drawing.PointF[]> newPoints = new List<System.Drawing.PointF[]>();
            foreach (System.Drawing.PointF[] point in points)
            {
                for (int i = 0; i < point.Length; i++)
                {
                    // Stored pixel points are rescaled in place by the size ratio, which also
                    // changes the arrays the caller passed to AddCurve. Example: X 100 at width
                    // 320 resized to 640 becomes 200.
                    point[i] = new System.Drawing.PointF(point[i].X * w / width, point[i].Y * h / height);
                }
                newPoints.Add(point);
            }
            points = newPoints;
            List<System.Drawing.PointF[]> newCursors = new List<System.Drawing.PointF[]>();
            foreach (System.Drawing.PointF[] cursor in cursors)
            {
                for (int i = 0; i < cursor.Length; i++)
                {
                    cursor[i] = new System.Drawing.PointF(cursor[i].X * w / width, cursor[i].Y * h / height);
                }
                newCursors.Add(cursor);
            }
            cursors = newCursors;

            // The sizes are updated only after rescaling, because the ratios above need the old
            // width and height.
            width = w;
            height = h;
            // The new Graphics has no transform yet, so the flip is applied to it before Draw
            // runs.
            graphicsTransform();
            rateX = width / maxX;
            rateY = height / maxY;
            Draw();
        }

        private void graphicsTransform()
        {
            // The translate is applied first and the scale second, so y maps to height - 1 - y.
            // Data y 0 lands on the bottom row and y height-1 on the top row.
            g.ScaleTransform(1, -1);
            g.TranslateTransform(0, -height + 1);
        }

        public void Draw()
        {
            System.Drawing.Pen gridPen = new System.Drawing.Pen(gridColor);
            System.Drawing.Brush fontBrush = new System.Drawing.SolidBrush(fontColor);
            System.Drawing.Font f = new System.Drawing.Font("MS UI Gothic", 9);
            System.Drawing.Brush board = new System.Drawing.SolidBrush(bgColor);

            // VisibleClipBounds is given in the transformed coordinates, so this fills the whole
            // bitmap with the background.
            g.FillRectangle(board, g.VisibleClipBounds);

            if (enableGrid)
                drawGrid(gridPen);
            if (enableNums)
                drawNumber(f, fontBrush);
            if (enableCurves)
                drawCurves();
            if (enableCursors)
                drawCursors();

            gridPen.Dispose(); fontBrush.Dispose(); f.Dispose(); board.Dispose();
            // The redraw wiped any inverted column, so the tracker is reset; otherwise the next
            // DrawCursorLine would invert a clean column back.
            RefleshImage(this, EventArgs.Empty);
            prevCursorLinePos = int.MinValue;
        }

        /// <summary>
        /// Identical to Draw except that it draws the value lists, which are scaled at the current
        /// rates rather than stored as pixels.
        /// </summary>
        public void NewDraw()
        {
            System.Drawing.Pen gridPen = new System.Drawing.Pen(gridColor);
            System.Drawing.Brush fontBrush = new System.Drawing.SolidBrush(fontColor);
            System.Drawing.Font f = new System.Drawing.Font("MS UI Gothic", 9);
            System.Drawing.Brush board = new System.Drawing.SolidBrush(bgColor);

            g.FillRectangle(board, g.VisibleClipBounds);

            if (enableGrid)
                drawGrid(gridPen);
            if (enableNums)
                drawNumber(f, fontBrush);
            if (enableCurves)
                newDrawCurves();
            if (enableCursors)
                newDrawCursors();

            gridPen.Dispose(); fontBrush.Dispose(); f.Dispose(); board.Dispose();
            RefleshImage(this, EventArgs.Empty);
            prevCursorLinePos = int.MinValue;
        }

        void drawGrid(System.Drawing.Pen pen)
        {
            // Example: MaxX 160 with IntervalX 10 draws 17 vertical lines, 0 to 16, every
            // 320/160*10 = 20 px.
            for (int i = 0; i <= MaxX / IntervalX; i++)
                g.DrawLine(pen, i * (float)(width / MaxX * IntervalX), 0, i * (float)(width / MaxX * IntervalX), height - 1);
            for (int i = 0; i <= MaxY / IntervalY; i++)
                g.DrawLine(pen, 0, i * (float)(height / MaxY * IntervalY), width - 1, i * (float)(height / MaxY * IntervalY));
        }

        void drawNumber(System.Drawing.Font font, System.Drawing.Brush brush)
        {
            for (int i = 0; i <= MaxX / IntervalX; i++)
            {
                // Labels are drawn with the transform removed so the text is not mirrored, and the
                // flip is restored after each label. The -7/-10 offsets shift two- and three-digit
                // numbers left of their line.
                g.ResetTransform();
                // Label spacing here is truncated to int, while drawGrid uses float, so with
                // fractional spacing the labels drift away from their lines.
                if (i * IntervalX < 100)
                    g.DrawString(System.Convert.ToString(i * IntervalX), font, brush, i * (int)(width / MaxX * IntervalX) - 7, height - 12);
                else
                    g.DrawString(System.Convert.ToString(i * IntervalX), font, brush, i * (int)(width / MaxX * IntervalX) - 10, height - 12);

                graphicsTransform();
            }
            for (int i = 0; i <= MaxY / IntervalY; i++)
            {
                g.ResetTransform();
                // In untransformed pixels, height - i*spacing puts label i*IntervalY on its grid
                // line counted up from the bottom.
                g.DrawString(System.Convert.ToString(i * IntervalY), font, brush, -1, height - i * (int)(height / MaxY * IntervalY));
                graphicsTransform();
            }
        }

        void drawCurves()
        {
            // Pens and point arrays are paired by index; extra entries in either list are ignored,
            // and a failing curve is skipped silently.
            if (curvePens != null && points != null)
                for (int i = 0; i < Math.Min(curvePens.Count, points.Count); i++)
                {
                    try
                    {
                        g.DrawLines(curvePens[i], points[i]);
                    }
                    catch { }
                }
        }

        void newDrawCurves()
        {
            if (curvePens != null && curveSetPointsX != null && curveSetPointsY != null)
            {
                try
                {
                    // The curve count is the smallest of the X list count, Y list count and pen
                    // count. The outer catch drops any remaining curves after an error.
                    for (int i = 0, curveCount = curveSetPointsX.Count, yCount = curveSetPointsY.Count, penCount = curvePens.Count, ci = Math.Min(Math.Min(curveCount, yCount), penCount); i < ci; i++)    // 曲線の数
                    {
                        List<System.Drawing.PointF> points = new List<System.Drawing.PointF>();

                        // Each curve uses as many points as its shorter coordinate list. Points
                        // are converted through ToPointF, so they follow MaxX, MaxY and ChangeSize
                        // with no stored pixels to rescale.
                        for (int j = 0; j < Math.Min(curveSetPointsX[i].Count, curveSetPointsY[i].Count); j++)        // 曲線の点の数だけ
                        {
                            points.Add(ToPointF(CurveSetPointsX[i][j], curveSetPointsY[i][j]));
                        }
                        try
                        {
                            // DrawLines needs at least two points; a shorter curve throws, and the
                            // catch skips that curve.
                            g.DrawLines(curvePens[i], points.ToArray());
                        }
                        catch (Exception) { }
                    }
                }
                catch { }
            }
        }

        void drawCursors()
        {
            if (cursorPens != null && cursors != null)
                for (int i = 0; i < Math.Min(cursorPens.Count, cursors.Count); i++)
                {
                    for (int j = 0; j < cursors[i].Length; j++)
                    {
                        try
                        {
                            // Each point is drawn as an X made of two diagonals with half-size
                            // cursorSize, 7x7 pixels when it is 3, with coordinates truncated to
                            // int.
                            g.DrawLine(cursorPens[i], (int)cursors[i][j].X - cursorSize, (int)cursors[i][j].Y - cursorSize,
                                                      (int)cursors[i][j].X + cursorSize, (int)cursors[i][j].Y + cursorSize);
                            g.DrawLine(cursorPens[i], (int)cursors[i][j].X - cursorSize, (int)cursors[i][j].Y + cursorSize,
                                                      (int)cursors[i][j].X + cursorSize, (int)cursors[i][j].Y - cursorSize);
                        }
                        catch { }
                    }
                }
        }

        void newDrawCursors()
        {
            if (CursorPointsX != null && CursorPointsY != null)
                for (int i = 0; i < Math.Min(CursorPointsX.Count, CursorPointsY.Count); i++)
                {
                    try
                    {
                        // Cursor values go through the same rates as curves. These cursors always
                        // use white, whatever cursorPens holds.
                        int xx = (int)(CursorPointsX[i] * rateX);
                        int yy = (int)(CursorPointsY[i] * rateY);

                        g.DrawLine(System.Drawing.Pens.White, xx - cursorSize, yy - cursorSize,
                                                              xx + cursorSize, yy + cursorSize);
                        g.DrawLine(System.Drawing.Pens.White, xx - cursorSize, yy + cursorSize,
                                                              xx + cursorSize, yy - cursorSize);
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("ERROR");
                    }
                }
        }

        /// <summary>
        /// The pen and array are stored by reference and paired by index. Null input or fewer than
        /// two points adds nothing and returns false.
        /// </summary>
        public bool AddCurve(System.Drawing.Pen pen, System.Drawing.PointF[] p)
        {
            if (pen == null || p == null)
                return false;
            if (p.Length < 2)
                return false;
            curvePens.Add(pen);
            points.Add(p);
            return true;
        }

        public bool AddCurve(System.Drawing.Pen pen, double[] x, double[] y)
        {
            if (x == null)
                return false;
            if (y == null)
                return false;
            // Only the shorter length is used. Example: five x values and three y values give
            // three points.
            int l = Math.Min(x.Length, y.Length);
            if (l < 2)
                return false;
            if (pen == null)
                return false;

            System.Drawing.PointF[] p = new System.Drawing.PointF[l];
            for (int i = 0; i < l; i++)
            {
                p[i] = ToPointF(x[i], y[i]);
            }
            // Pixels are fixed at the current rates, so a later MaxX or MaxY change does not move
            // these points; only ChangeSize rescales them.
            if (AddCurve(pen, p))
                return true;
            else
                return false;
        }

        public bool AddCurve(System.Drawing.Color color, System.Drawing.PointF[] p)
        {
            if (AddCurve(new System.Drawing.Pen(color), p))
                return true;
            else
                return false;
        }

        public bool AddCurve(System.Drawing.Color color, double[] x, double[] y)
        {
            if (AddCurve(new System.Drawing.Pen(color), x, y))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Curves set through CurveSetPointsX/Y are not cleared here; they change only when those
        /// lists change.
        /// </summary>
        public void ClearCurve()
        {
            curvePens = new List<System.Drawing.Pen>();
            multiCurvePens = new List<List<System.Drawing.Pen>>();
            points = new List<System.Drawing.PointF[]>();
        }

        /// <summary>
        /// Same conversion as AddCurve, but it fills the cursor set drawn by Draw. Each array needs
        /// at least two points even though every point is drawn on its own.
        /// </summary>
        public bool AddPoints(System.Drawing.Pen pen, double[] x, double[] y)
        {
            if (x == null)
                return false;
            if (y == null)
                return false;
            int l = Math.Min(x.Length, y.Length);
            if (l < 2)
                return false;
            if (pen == null)
                return false;

            System.Drawing.PointF[] p = new System.Drawing.PointF[l];
            for (int i = 0; i < l; i++)
            {
                p[i] = ToPointF(x[i], y[i]);
            }
            if (AddPoints(pen, p))
                return true;
            else
                return false;
        }

        public bool AddPoints(System.Drawing.Pen pen, System.Drawing.PointF[] p)
        {
            if (pen == null || p == null)
                return false;
            if (p.Length < 2)
                return false;
            cursorPens.Add(pen);
            cursors.Add(p);
            return true;
        }

        /// <summary>
        /// Clears both cursor sets, the pixel arrays for Draw and the value lists for NewDraw.
        /// </summary>
        public void ClearPoints()
        {
            cursorPens = new List<System.Drawing.Pen>();
            cursors = new List<System.Drawing.PointF[]>();
            cursorPointsX = new List<double>();
            cursorPointsY = new List<double>();
        }

        /// <summary>
        /// No y flip is done here; the Graphics transform handles that. Example: x 80 at rateX 2
        /// gives 160 px.
        /// </summary>
        public System.Drawing.PointF ToPointF(double x, double y)
        {
            return new System.Drawing.PointF((float)(x * rateX), (float)(y * rateY));
        }

        /// <summary>
        /// Bitmap column that is currently inverted; int.MinValue means none is.
        /// </summary>
        int prevCursorLinePos;
        public void DrawCursorLine(double value)
        {
            // Works on bitmap pixels directly, bypassing the transform. Example: value 50 at rateX
            // 2 gives column 100.
            int x = (int)(value * rateX);

            // Inverting twice restores a pixel, so inverting the new column and then the previous
            // one moves the line without a full redraw. An unchanged column is left alone.
            if (x != prevCursorLinePos)
            {
                // An off-bitmap column is not drawn but is still recorded, so moving back into
                // range later inverts nothing wrongly.
                if (x >= 0 && x < width)
                {
                    for (int y = 0; y < height; y++)
                    {
                        System.Drawing.Color color = bitmap.GetPixel(x, y);
                        // The rebuilt colour is always fully opaque, whatever alpha the pixel had.
                        color = System.Drawing.Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
                        bitmap.SetPixel(x, y, color);
                    }
                }
                if (prevCursorLinePos >= 0 && prevCursorLinePos < width)
                {
                    for (int y = 0; y < height; y++)
                    {
                        System.Drawing.Color color = bitmap.GetPixel(prevCursorLinePos, y);
                        color = System.Drawing.Color.FromArgb(255 - color.R, 255 - color.G, 255 - color.B);
                        bitmap.SetPixel(prevCursorLinePos, y, color);
                    }
                }
            }

            prevCursorLinePos = x;
            RefleshImage(this, EventArgs.Empty);
        }

        public bool EnableGrid { get { return enableGrid; } set { enableGrid = value; } }
        public bool EnableNums { get { return enableNums; } set { enableNums = value; } }

        public bool EnableCurves { get { return enableCurves; } set { enableCurves = value; } }
        public bool EnableCursors { get { return enableCursors; } set { enableCursors = value; } }

        public System.Drawing.Color BgColor { get { return bgColor; } set { bgColor = value; } }
        public System.Drawing.Color GridColor { get { return gridColor; } set { gridColor = value; } }
        public System.Drawing.Color FontColor { get { return fontColor; } set { fontColor = value; } }

        public double MinX { get { return minX; } set { minX = value; } }
        public double MinY { get { return minY; } set { minY = value; } }
        /// <summary>
        /// Changing MaxX or MaxY recomputes its rate at once; changing an interval affects only the
        /// grid and labels. A value of 0 makes the rate infinite.
        /// </summary>
        public double MaxX { get { return maxX; } set { maxX = value; rateX = width / value; } }
        public double MaxY { get { return maxY; } set { maxY = value; rateY = height / value; } }
        public double IntervalX { get { return intervalX; } set { intervalX = value; } }
        public double IntervalY { get { return intervalY; } set { intervalY = value; } }

        /// <summary>
        /// The inverse of rateX: data units covered by one pixel, e.g. 160 / 320 = 0.5.
        /// </summary>
        public double XValuePerPixel { get { return maxX / width; } }
        public double YValuePerPixel { get { return maxY / height; } }

        public string GetCoordinateString(System.Windows.Forms.MouseEventArgs e)
        {
            // Converts a mouse pixel back to data values. The y term mirrors the flip transform.
            // Example: height 400, maxY 4, e.Y 399 gives y 0.
            double x = maxX / width * e.X;
            return x.ToString() + ", " + (maxY / height * (height - e.Y - 1)).ToString();
        }

        public string GetCoordinateString(System.Windows.Forms.MouseEventArgs e, string formatX, string formatY)
        {
            double x = maxX / width * e.X;
            return x.ToString(formatX) + ", " + (maxY / height * (height - e.Y - 1)).ToString(formatY);
        }

        private System.Drawing.Graphics g;

        private System.Drawing.Bitmap bitmap;
        private int width, height;

        private int cursorSize;

        private double minX, maxX, minY, maxY, intervalX, intervalY;
        private double rateX, rateY;

        private System.Drawing.Color bgColor, gridColor, fontColor, cursorColor;

        private List<System.Drawing.PointF[]> points;
        private List<System.Drawing.Pen> curvePens;                       //曲線を描く色と太さ
        private List<List<System.Drawing.Pen>> multiCurvePens;              //複数曲線を描く色と太さ(二次元配列対応)

        private List<System.Drawing.PointF[]> cursors;
        private List<System.Drawing.Pen> cursorPens;                      //カーソルを描く色と太さ

        private List<List<double>> curveSetPointsX;                 // CurvesPointsをList<List<double>>に
        private List<List<double>> curveSetPointsY;
        private List<double> cursorPointsX;                         // CursorsをList<double>に
        private List<double> cursorPointsY;
        private bool enableGrid, enableNums, enableCurves, enableCursors, antiAliasing;
    }
}
