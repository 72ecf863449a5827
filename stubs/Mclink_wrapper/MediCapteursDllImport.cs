// Stand-in for the pressure platform's device library, which cannot be had here. It holds only the
// members that ExempleMclib and reechant_regression call: it refuses every distributor ID, reads a
// synthetic frame instead of the platform's, and computes on frames for real. The real device
// library replaces it. Each member returns 0 or more for success and a negative code for an error.
using System;
using System.Threading;

namespace Mclink_wrapper
{
    public static class MediCapteursDllImport
    {
        private const int ErrorRefused = -1;
        private const int ErrorBuffer = -2;

        // Coordinates of mcGetPodoCG run from 0 to this span across the frame.
        private const int Span = 4000;

        private static int nbReads = 0;

        /// <summary>
        /// The device library checks the distributor ID. This stand-in holds no valid one.
        /// </summary>
        public static int mcInitialization(string distributorId, int parameter, int mode)
        {
            return ErrorRefused;
        }

        public static int mcSetParameter(int parameter, int value)
        {
            return 0;
        }

        public static int mcStartAcqContinue(int frequency)
        {
            return 0;
        }

        public static int mcStopAcqContinue()
        {
            return 0;
        }

        public static int mcRelease()
        {
            return 0;
        }

        /// <summary>
        /// Fills the buffer as one square row-major frame with two feet, the pressure moving from
        /// one to the other as reads go on.
        /// </summary>
        public static int mcReadPodo(byte[] frame)
        {
            int n = (int)Math.Sqrt(frame.Length);
            double left = 0.5 + 0.4 * Math.Sin(Interlocked.Increment(ref nbReads) * 2 * Math.PI / 40);
            Array.Clear(frame, 0, frame.Length);
            for (int row = 0; row < n; row++)
            {
                for (int col = 0; col < n; col++)
                {
                    double x = (col + 0.5) / n;
                    double y = (row + 0.5) / n;
                    double pressure = Math.Max(Foot(x - 0.3, y), 0) * left + Math.Max(Foot(x - 0.7, y), 0) * (1 - left);
                    frame[row * n + col] = (byte)(pressure > 0 ? 1 + pressure * 254 : 0);
                }
            }
            return 0;
        }

        // 1 at the foot's centre down to 0 at its edge, negative outside; dx runs across from the
        // foot's axis, y down the frame. The foot narrows at the arch.
        private static double Foot(double dx, double y)
        {
            double t = (y - 0.5) / 0.4;
            double half = 0.12 * (1 - 0.4 * Math.Exp(-t * t * 8));
            double u = dx / half;
            return 1 - u * u - t * t;
        }

        /// <summary>
        /// Writes into dst the 2·rows × 2·cols image interpolated (bilinear) from the rows × cols
        /// src. Modes 0 and 1 give the same.
        /// </summary>
        public static int mcDoubleImage(byte[] src, byte[] dst, int rows, int cols, int mode)
        {
            if (src.Length < rows * cols || dst.Length < 4 * rows * cols)
                return ErrorBuffer;
            for (int r = 0; r < 2 * rows; r++)
            {
                double y = Math.Min(Math.Max((r - 0.5) / 2, 0), rows - 1);
                int y0 = (int)y;
                int y1 = Math.Min(y0 + 1, rows - 1);
                double fy = y - y0;
                for (int c = 0; c < 2 * cols; c++)
                {
                    double x = Math.Min(Math.Max((c - 0.5) / 2, 0), cols - 1);
                    int x0 = (int)x;
                    int x1 = Math.Min(x0 + 1, cols - 1);
                    double fx = x - x0;
                    double top = src[y0 * cols + x0] * (1 - fx) + src[y0 * cols + x1] * fx;
                    double bottom = src[y1 * cols + x0] * (1 - fx) + src[y1 * cols + x1] * fx;
                    dst[r * 2 * cols + c] = (byte)Math.Round(top * (1 - fy) + bottom * fy);
                }
            }
            return 0;
        }

        /// <summary>
        /// Three little-endian Int32: the frame's lowest value, its highest, and the
        /// pressure-weighted mean column.
        /// </summary>
        public static int mcGetCalculs(byte[] frame, byte[] result)
        {
            if (result.Length < 12)
                return ErrorBuffer;
            int n = (int)Math.Sqrt(frame.Length);
            int min = 255, max = 0;
            long total = 0, sumCol = 0;
            for (int i = 0; i < n * n; i++)
            {
                min = Math.Min(min, frame[i]);
                max = Math.Max(max, frame[i]);
                total += frame[i];
                sumCol += (long)frame[i] * (i % n);
            }
            Put(result, 0, min);
            Put(result, 4, max);
            Put(result, 8, total == 0 ? 0 : (int)(sumCol / total));
            return 0;
        }

        /// <summary>
        /// Three x/y Int32 pairs on the 0 to 4000 span: the centre of pressure of the whole frame,
        /// of its left half and of its right half.
        /// </summary>
        public static int mcGetPodoCG(byte[] frame, byte[] result)
        {
            if (result.Length < 24)
                return ErrorBuffer;
            int n = (int)Math.Sqrt(frame.Length);
            PutCentre(frame, n, 0, n, result, 0);
            PutCentre(frame, n, 0, n / 2, result, 8);
            PutCentre(frame, n, n / 2, n, result, 16);
            return 0;
        }

        // Centre of pressure of the columns from firstCol to before endCol; 0, 0 with no pressure.
        private static void PutCentre(byte[] frame, int n, int firstCol, int endCol, byte[] result, int offset)
        {
            double total = 0, sumX = 0, sumY = 0;
            for (int row = 0; row < n; row++)
            {
                for (int col = firstCol; col < endCol; col++)
                {
                    int value = frame[row * n + col];
                    total += value;
                    sumX += value * (col + 0.5);
                    sumY += value * (row + 0.5);
                }
            }
            Put(result, offset, total == 0 ? 0 : (int)(sumX / total * Span / n));
            Put(result, offset + 4, total == 0 ? 0 : (int)(sumY / total * Span / n));
        }

        private static void Put(byte[] result, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
                result[offset + i] = (byte)(value >> (8 * i));
        }
    }
}
