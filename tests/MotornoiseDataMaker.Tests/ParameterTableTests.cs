/*
 * Checks how MotornoiseDataMakerMain reads a parameter table CSV and turns it into frequency and
 * volume tables, a sound setting text and graph data. Most tests load the shared sample through
 * LoadSample, then call an export method through Export, which writes to a fresh path from
 * TestFiles and reads the lines back. Other tests write small tables with TestFiles.WriteTable to
 * probe header, encoding, duplicate and default handling. Expected speeds come from
 * SampleConstant, so 200, 400, 600 and 900 Hz map to 22.95, 45.90, 68.85 and 103.27.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BveTool;
using Xunit;

namespace MotornoiseDataMaker.Tests
{
    public class ParameterTableTests
    {
        /// <summary>
        /// Exact first line a table must carry; the Shift_JIS test shows that the text after the
        /// colon names the encoding used to read the rest.
        /// </summary>
        private const string Header = "Motornoise Data Maker Parameter Table 1.00:UTF-8";

        // Speed per hertz of the sample: 860 mm wheels and 85 large-gear teeth.
        private static readonly double SampleConstant = 860.0 / 85 / 88.17183847291003;

        /// <summary>
        /// Fails the test at once if the sample does not load, so later asserts never run against
        /// an empty instance.
        /// </summary>
        private static MotornoiseDataMakerMain LoadSample()
        {
            MotornoiseDataMakerMain main = new MotornoiseDataMakerMain();
            Assert.True(main.CsvParamsLoad(TestFiles.Sample));
            return main;
        }

        /// <summary>
        /// Takes the export method as a delegate so every table goes through the same
        /// write-then-read path; its bool result must be true before the file is read.
        /// </summary>
        private static string[] Export(Func<string, bool> export)
        {
            string path = TestFiles.NewPath("out.csv");
            Assert.True(export(path));
            return File.ReadAllLines(path);
        }

        [Fact]
        public void CsvParamsLoad_ReadsSampleTable()
        {
            MotornoiseDataMakerMain main = LoadSample();

            Assert.Equal(860, main.Diameter);
            Assert.Equal(85, main.LargeGearteeth);
            Assert.Equal(90, main.Speed);
            // MaxIndex is the highest sound index, 3 for the sample's four sounds.
            Assert.Equal(3, main.MaxIndex);
            var list = main.MotornoiseParamaterList;
            Assert.Equal(new[] { 0, 1, 2, 3 }, list.Select(p => p.Index));
            Assert.Equal(new[] { 200.0, 400, 600, 900 }, list.Select(p => p.GearmeshFrequency));
            Assert.Equal(new[] { "motor0.wav", "motor1.wav", "motor2.wav", "motor3.wav" }, list.Select(p => p.FileName));
            Assert.Equal(new[] { "low", "middle", "high", "top" }, list.Select(p => p.Label));
        }

        [Fact]
        public void ExportFreqTable_WritesPitchAtReferenceSpeed()
        {
            string[] lines = Export(LoadSample().ExportFreqTable);

            // Two header rows give the indexes and labels, then a zero-speed row, then one row at
            // the 90 km/h reference speed.
            Assert.Equal(4, lines.Length);
            Assert.Equal("#,0,1,2,3", lines[0]);
            Assert.Equal("#,low,middle,high,top", lines[1]);
            Assert.Equal("0,0,0,0,0", lines[2]);
            string[] cells = lines[3].Split(',');
            Assert.Equal("90.00", cells[0]);
            double[] frequencies = { 200, 400, 600, 900 };
            for (int i = 0; i < 4; i++)
            {
                // Each pitch is the reference speed over the sound's own speed, e.g. 90 / 22.95 ≈
                // 3.92 for 200 Hz.
                Assert.Equal(90 / (frequencies[i] * SampleConstant), double.Parse(cells[i + 1]), 6);
            }
        }

        [Fact]
        public void ExportVolTable_WritesTriangleForEachSound()
        {
            string[] lines = Export(LoadSample().ExportVolTable);

            // Each sound's column holds 1 at its own speed and 0 at its neighbours' speeds, with
            // empty cells further out.
            Assert.Equal(new[] {
                "#,0,1,2,3",
                "#,low,middle,high,top",
                "0,0,0,0,0",
                "22.95,1,0,,",
                "45.90,0,1,0,",
                "68.85,,0,1,0",
                "103.27,,,0,1" }, lines);
        }

        [Fact]
        public void ExportSettingText_WritesMotorSection()
        {
            string path = TestFiles.NewPath("sound.txt");

            Assert.True(LoadSample().ExportSettingText(path));

            Assert.Equal("[Motor]\r\n0 = motor0.wav\r\n1 = motor1.wav\r\n2 = motor2.wav\r\n3 = motor3.wav\r\n", File.ReadAllText(path));
        }

        [Fact]
        public void ParameterSettings_ChangeExports()
        {
            MotornoiseDataMakerMain main = LoadSample();

            // Doubling SpeedRate doubles each sound's speed, so the first row moves from 22.95 to
            // 45.90.
            main.SpeedRate = 2;
            Assert.Equal("45.90,1,0,,", Export(main.ExportVolTable)[3]);

            // SpeedRate is still 2 here, and the expected pitch, 180 / 22.95 ≈ 7.84, is twice the
            // sample's.
            main.Diameter = 430;
            Assert.Equal(2 * 90 / (200 * SampleConstant), double.Parse(Export(main.ExportFreqTable)[3].Split(',')[1]), 6);
        }

        [Fact]
        public void CreateGraphData_PlotsPitchWhereAudibleAndVolumeTriangles()
        {
            MotornoiseDataMakerMain main = LoadSample();

            main.CreateGraphData();

            var data = main.MotorNoiseGraphDataList;
            Assert.Equal(new[] { 0, 1, 2, 3 }, data.Select(d => d.Index));
            // The middle sound has two pens, of widths 3 and 1.
            Assert.Equal(new float[] { 3, 1 }, data[1].PenList.Select(p => p.Width));
            double s0 = 200 * SampleConstant, s1 = 400 * SampleConstant, s2 = 600 * SampleConstant, s3 = 900 * SampleConstant;
            // Pitch of the middle sound is drawn only between its neighbours' speeds.
            Assert.True(data[1].PointXList[0].First() > s0 && data[1].PointXList[0].First() < s0 + 0.2);
            Assert.True(data[1].PointXList[0].Last() < s2 && data[1].PointXList[0].Last() > s2 - 0.2);
            // Volume: 0 at the neighbours' speeds, 1 at its own, never above 1.
            Func<int, double, double> volumeAt = (i, x) => data[i].PointYList[1][(int)Math.Round(x / 0.2)];
            Assert.Equal(0, volumeAt(1, s0), 1);
            Assert.Equal(1, volumeAt(1, s1), 1);
            Assert.Equal(0, volumeAt(1, s2), 1);
            // The top sound stays at full volume above its own speed.
            Assert.Equal(1, volumeAt(3, 150));
            // Below the lowest sound, volume rises linearly from 0 at standstill: at 10 km/h it is
            // 10 / 22.95.
            Assert.Equal(1, volumeAt(0, 10) / (10 / s0), 6);
            // Pitch keeps rising past the reference speed of 90 km/h.
            Assert.Equal(data[3].PointXList[0].Last() / s3, data[3].PointYList[0].Last(), 6);
        }

        [Fact]
        public void CsvParamsLoad_RefusesWrongHeaderOrNoSoundAndExportsNothing()
        {
            MotornoiseDataMakerMain main = new MotornoiseDataMakerMain();
            string path = TestFiles.WriteTable("Some Other Table 1.00:UTF-8", Encoding.UTF8, "soundindex,0", "gearnoisefrequency,400");
            string output = TestFiles.NewPath("out.csv");

            Assert.False(main.CsvParamsLoad(path));
            // A table whose only frequencies are 0 keeps no sound and is refused as well.
            Assert.False(main.CsvParamsLoad(TestFiles.WriteTable(Header, Encoding.UTF8, "soundindex,0,1", "gearnoisefrequency,0,0")));

            // After the failed loads nothing is loaded, so every export returns false without
            // creating the file.
            Assert.False(main.ExportFreqTable(output));
            Assert.False(main.ExportVolTable(output));
            Assert.False(main.ExportSettingText(output));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void CsvParamsLoad_KeepsFirstOfDuplicateFrequenciesAndIndexes()
        {
            MotornoiseDataMakerMain main = new MotornoiseDataMakerMain();
            string path = TestFiles.WriteTable(Header, Encoding.UTF8,
                "soundindex,0,1,2,2,3,-1",
                "gearnoisefrequency,200,200,400,500,0,700");

            // The first of each duplicate wins: index 1 is dropped for repeating 200 Hz and the
            // second index 2 for repeating its index; index 3 with a zero frequency and index -1
            // are dropped too.
            Assert.True(main.CsvParamsLoad(path));

            Assert.Equal(new[] { 0, 2 }, main.MotornoiseParamaterList.Select(p => p.Index));
            Assert.Equal(new[] { 200.0, 400 }, main.MotornoiseParamaterList.Select(p => p.GearmeshFrequency));
            // Without a label row, the label is Motor followed by the index.
            Assert.Equal("Motor2", main.MotornoiseParamaterList[1].Label);
        }

        [Fact]
        public void CsvParamsLoad_DecimalPlacesZeroWritesWholeSpeeds()
        {
            MotornoiseDataMakerMain main = new MotornoiseDataMakerMain();
            string path = TestFiles.WriteTable(Header, Encoding.UTF8,
                "wheeldiameter,860", "largegearteeth,85", "decimalplaces,0",
                "soundindex,0", "gearnoisefrequency,400");

            Assert.True(main.CsvParamsLoad(path));

            // With no decimal places the reference speed prints as 90, and 45.90 rounds to 46.
            Assert.Equal("90", Export(main.ExportFreqTable)[3].Split(',')[0]);
            Assert.Equal("46,1", Export(main.ExportVolTable)[3]);
        }

        [Fact]
        public void CsvParamsLoad_ReadsTableInHeaderEncoding()
        {
            MotornoiseDataMakerMain main = new MotornoiseDataMakerMain();
            string path = TestFiles.WriteTable("Motornoise Data Maker Parameter Table 1.00:Shift_JIS", Encoding.GetEncoding("Shift_JIS"),
                "soundindex,0", "motornoisefilename,モーター0.wav", "label,低速", "gearnoisefrequency,400");
            string setting = TestFiles.NewPath("sound.txt");

            Assert.True(main.CsvParamsLoad(path));

            // The label and file name are read through the Shift_JIS encoding named in the header,
            // and the setting text keeps the file name unchanged.
            Assert.Equal("#,低速", Export(main.ExportVolTable)[1]);
            Assert.True(main.ExportSettingText(setting));
            Assert.Equal("[Motor]\r\n0 = モーター0.wav\r\n", File.ReadAllText(setting));
        }

        [Fact]
        public void CsvParamsLoad_DerivesOrDefaultsLargeGearTeeth()
        {
            MotornoiseDataMakerMain rounded = new MotornoiseDataMakerMain();
            Assert.True(rounded.CsvParamsLoad(TestFiles.WriteTable(Header, Encoding.UTF8,
                "smallgearteeth,14", "gearratio,6.07", "soundindex,0", "gearnoisefrequency,400")));
            // 14 small teeth × 6.07 = 84.98, which is rounded to 85.
            Assert.Equal(85, rounded.LargeGearteeth);

            MotornoiseDataMakerMain none = new MotornoiseDataMakerMain();
            Assert.True(none.CsvParamsLoad(TestFiles.WriteTable(Header, Encoding.UTF8,
                "soundindex,0", "gearnoisefrequency,400")));
            // With no gear data the large gear defaults to 99, and the speed uses an 820 mm wheel:
            // 400 × 820 / 99 / 88.17183847291003 ≈ 37.6.
            Assert.Equal(99, none.LargeGearteeth);
            double speed = double.Parse(Export(none.ExportVolTable)[3].Split(',')[0]);
            Assert.Equal(400 * 820.0 / 99 / 88.17183847291003, speed, 1);
        }

        [Fact]
        public void Frequency_GivesSpeedAndToneName()
        {
            MotornoiseDataMakerMain main = LoadSample();

            // FreqToSpeed multiplies by the sample constant, and SpeedToFreq undoes it, so the
            // round trip returns 400.
            Assert.Equal(400 * SampleConstant, main.FreqToSpeed(400), 9);
            Assert.Equal(400.0, main.SpeedToFreq(main.FreqToSpeed(400)), 9);
            // 110 Hz and 870 Hz both name A, 1000 Hz names B, and 0 Hz gives a dash.
            Assert.Equal("A / ラ", main.FreqToToneString(110));
            Assert.Equal("B / シ", main.FreqToToneString(1000));
            Assert.Equal("A / ラ", main.FreqToToneString(870));
            Assert.Equal("-", main.FreqToToneString(0));
        }
    }
}
