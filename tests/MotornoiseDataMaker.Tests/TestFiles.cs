/*
 * Supplies test file paths: Sample points at sample.csv beside the test binaries, while NewPath
 * and WriteTable put each written file in its own new temporary folder.
 */
using System;
using System.IO;
using System.Text;

namespace MotornoiseDataMaker.Tests
{
    static class TestFiles
    {
        public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.csv");

        public static string NewPath(string fileName)
        {
            // A GUID folder name keeps calls with the same file name apart.
            string folder = Path.Combine(Path.GetTempPath(), "mndm-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Writes a parameter table with the given header and lines into a new temporary folder.
        /// </summary>
        public static string WriteTable(string header, Encoding encoding, params string[] lines)
        {
            string path = NewPath("table.csv");
            // With no lines, the file holds the header followed by two newlines.
            File.WriteAllText(path, header + "\n" + string.Join("\n", lines) + "\n", encoding);
            return path;
        }
    }
}
