// Stand-in for the WriteableBitmapEx package, which cannot be had here. It holds only the members
// that AlviLor, ExempleMclib and reechant_regression call, and draws with them for real. The real
// package replaces it where it can be had.
using System.Runtime.InteropServices;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A blank (transparent) bitmap of pixelWidth × pixelHeight, Pbgra32 at 96 dpi.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32, null);
        }
    }

    /// <summary>
    /// Keeps the bitmap locked from GetBitmapContext until Dispose. Every drawing member also locks
    /// on its own and marks what it draws dirty, so it works with or without a context.
    /// </summary>
    public sealed class BitmapContext : IDisposable
    {
        private readonly WriteableBitmap bitmap;

        internal BitmapContext(WriteableBitmap bitmap)
        {
            this.bitmap = bitmap;
            bitmap.Lock();
        }

        public void Dispose()
        {
            bitmap.Unlock();
        }
    }

    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            FillRectangle(bmp, 0, 0, bmp.PixelWidth, bmp.PixelHeight, color);
        }

        /// <summary>
        /// Fills x1 ≤ x &lt; x2, y1 ≤ y &lt; y2, clipped to the bitmap.
        /// </summary>
        public static void FillRectangle(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            bmp.Lock();
            try { Fill(bmp, x1, y1, x2, y2, ToPixel(color)); }
            finally { bmp.Unlock(); }
        }

        /// <summary>
        /// Fills the ellipse of radii xr and yr around (xc, yc), clipped to the bitmap.
        /// </summary>
        public static void FillEllipseCentered(this WriteableBitmap bmp, int xc, int yc, int xr, int yr, Color color)
        {
            int pixel = ToPixel(color);
            bmp.Lock();
            try
            {
                for (int y = yc - yr; y <= yc + yr; y++)
                {
                    double dy = yr == 0 ? 0 : (double)(y - yc) / yr;
                    int half = (int)(xr * Math.Sqrt(1 - dy * dy) + 0.5);
                    Fill(bmp, xc - half, y, xc + half + 1, y + 1, pixel);
                }
            }
            finally { bmp.Unlock(); }
        }

        /// <summary>
        /// Draws a plain line from (x1, y1) to (x2, y2), thickness pixels wide, clipped.
        /// </summary>
        public static void DrawLineAa(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color, int strokeThickness)
        {
            int pixel = ToPixel(color);
            int steps = Math.Max(Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            int offset = (strokeThickness - 1) / 2;
            bmp.Lock();
            try
            {
                for (int i = 0; i <= steps; i++)
                {
                    int x = steps == 0 ? x1 : x1 + (int)Math.Round((double)(x2 - x1) * i / steps);
                    int y = steps == 0 ? y1 : y1 + (int)Math.Round((double)(y2 - y1) * i / steps);
                    Fill(bmp, x - offset, y - offset, x - offset + strokeThickness, y - offset + strokeThickness, pixel);
                }
            }
            finally { bmp.Unlock(); }
        }

        // Pbgra32 holds premultiplied channels.
        private static int ToPixel(Color color)
        {
            int a = color.A;
            return (a << 24) | (color.R * a / 255 << 16) | (color.G * a / 255 << 8) | (color.B * a / 255);
        }

        // The bitmap must be locked by the caller.
        private static void Fill(WriteableBitmap bmp, int x1, int y1, int x2, int y2, int pixel)
        {
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            x2 = Math.Min(x2, bmp.PixelWidth);
            y2 = Math.Min(y2, bmp.PixelHeight);
            if (x1 >= x2 || y1 >= y2)
                return;
            int[] row = new int[x2 - x1];
            for (int i = 0; i < row.Length; i++)
                row[i] = pixel;
            for (int y = y1; y < y2; y++)
                Marshal.Copy(row, 0, bmp.BackBuffer + y * bmp.BackBufferStride + x1 * 4, row.Length);
            bmp.AddDirtyRect(new Int32Rect(x1, y1, x2 - x1, y2 - y1));
        }
    }
}
