/*
 * Holds an eight-colour pen palette in two forms: Color objects in Default and a per-instance
 * table of RGB integers. The table has the same values row by row. GetColor maps any index onto
 * the palette cyclically.
 */
using System;

namespace MyGraphics
{
    class BveToolColor
    {
        public static System.Drawing.Color[] Default = new System.Drawing.Color[8]{System.Drawing.Color.FromArgb(255,000,000),
                                                                    System.Drawing.Color.FromArgb(255,128,000),
                                                                    System.Drawing.Color.FromArgb(255,255,000),
                                                                    System.Drawing.Color.FromArgb(000,255,000),
                                                                    System.Drawing.Color.FromArgb(000,255,255),
                                                                    System.Drawing.Color.FromArgb(000,000,255),
                                                                    System.Drawing.Color.FromArgb(128,000,255),
                                                                    System.Drawing.Color.FromArgb(255,000,255)};

        public static System.Drawing.Color GetColor(int index)
        {
            // Example: index 9 gives 9 % 8 = 1, orange (255,128,0), and index -3 becomes 3, green.
            // Math.Abs throws OverflowException for int.MinValue.
            return Default[Math.Abs(index) % 8];
        }

        /// <summary>
        /// Each row is {R, G, B} and matches the Default entry at the same index.
        /// </summary>
        public int[,] penColor = new int[8, 3]{{255,000,000},
                                               {255,128,000},
                                               {255,255,000},
                                               {000,255,000},
                                               {000,255,255},
                                               {000,000,255},
                                               {128,000,255},
                                               {255,000,255}};
    }
}
