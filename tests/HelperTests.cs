/*
 * Exercises MYSQL helpers that need no database. They cover a value that depends on local time,
 * building and listing JSON, hashing, text comparison, image fingerprints, grid styling and
 * clearing of form fields. The Excel export is checked only on a path that stops before Excel. The
 * TZ variable is process-wide state, so its test restores it in a finally block. The export call
 * goes through Boxes.ClosedAfter, so a box it opens cannot hang the run.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace brivatro.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ZT_IsOneInsideMeetingHoursOnly()
        {
            // Keeps the caller's TZ so that the finally block can put it back. ClearCachedData
            // there makes the runtime read it again; without that, later tests would keep the last
            // shifted zone.
            string zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                Assert.Equal(1, ZTAt(9));
                Assert.Equal(0, ZTAt(13));
                Assert.Equal(1, ZTAt(16));
                Assert.Equal(0, ZTAt(20));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        /// <summary>ZT with the time zone moved so that local time is in the given hour.</summary>
        static int ZTAt(int hour)
        {
            // This is the number of hours to add to UTC to reach the wanted local hour, folded
            // into 0 to 23. At 15 UTC, hour 9 gives ((9-15)%24+24)%24 = 18.
            int offset = ((hour - DateTime.UtcNow.Hour) % 24 + 24) % 24;
            // Etc zones span only UTC-12 to UTC+14, so offsets above 14 are taken the other way
            // round: 18 becomes -6.
            if (offset > 14)
                offset -= 24;
            // Etc/GMT names carry the opposite sign, so UTC+6 is Etc/GMT-6 and UTC-6 is Etc/GMT+6.
            // An offset of 0 gives Etc/GMT+0.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
            // Drops the cached local zone so that any local time read after this uses the new TZ.
            TimeZoneInfo.ClearCachedData();
            return MYSQL.ZT();
        }

        [Fact]
        public void Getjson_BuildsTheObject_AndJXjson_ListsItsPairs()
        {
            JObject built = JObject.Parse(MYSQL.Getjson("7"));
            Assert.Equal(11, (int)built["a"]);
            Assert.Equal("7", (string)built["b"]);
            Assert.Equal("55", (string)built["e"]);
            // Each pair comes out as three spaces, the key, " : " and the value, with no separator
            // between pairs.
            Assert.Equal("   a : 1   b : 2", MYSQL.JXjson("{\"a\":1,\"b\":2}"));
        }

        [Fact]
        public void StringToSHA1Hash_GivesLowercaseHex()
        {
            // The digest is lowercase hex with no separators: 40 characters for the 20 bytes of
            // SHA-1.
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", MYSQL.StringToSHA1Hash("abc"));
        }

        [Fact]
        public void IsHandset_ChecksPrefixAndLength()
        {
            // The three cases split the rule: a 13 prefix with 11 digits, a 12 prefix, and a 13
            // prefix with only 10 digits.
            Assert.True(MYSQL.IsHandset("13812345678"));
            Assert.False(MYSQL.IsHandset("12812345678"));
            Assert.False(MYSQL.IsHandset("1381234567"));
        }

        [Fact]
        public void CalcSimilarDegree_CountsDifferences_AndRefusesUnequalLengths()
        {
            // "1100" and "1010" differ at the second and third positions, which gives 2. Strings
            // of different lengths throw ArgumentException instead of being padded.
            Assert.Equal(2, MYSQL.CalcSimilarDegree("1100", "1010"));
            Assert.Throws<ArgumentException>(() => MYSQL.CalcSimilarDegree("110", "1010"));
        }

        [Fact]
        public void Levenshtein_ScalesTheDistanceByTheLongerText()
        {
            // Turning kitten into sitting takes 3 edits, and the longer text has 7 characters. The
            // score is therefore 1 - 3/7, about 0.5714, checked to 4 decimal places.
            Assert.Equal(1 - 3f / 7, MYSQL.levenshtein("kitten", "sitting"), 4);
        }

        [Fact]
        public void GetHash_FingerprintsAFileAndAStreamAlike()
        {
            // Makes a 64x64 image with a black left half and a white right half, saved as a PNG
            // that both SimilarPhoto overloads read.
            string path = Path.Combine(Path.GetTempPath(), "brivatro-half.png");
            using (Bitmap image = new Bitmap(64, 64))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, 32, 64);
                }
                image.Save(path, ImageFormat.Png);
            }

            MYSQL fromFile = new MYSQL();
            fromFile.SimilarPhoto(path);
            string hash = fromFile.GetHash();
            // For this half-black image the expected fingerprint is 64 characters: 32 '0' followed
            // by 32 '1'.
            Assert.Equal(new string('0', 32) + new string('1', 32), hash);

            // The stream overload must give the same string as the path overload for the same
            // bytes.
            using (Stream stream = File.OpenRead(path))
            {
                MYSQL fromStream = new MYSQL();
                fromStream.SimilarPhoto(stream);
                Assert.Equal(hash, fromStream.GetHash());
            }
        }

        [Fact]
        public void DataGridView_YX_GivesTheHouseStyle()
        {
            DataGridView grid = new DataGridView();
            MYSQL.dataGridView_YX(grid);
            Assert.Equal(DataGridViewSelectionMode.FullRowSelect, grid.SelectionMode);
            Assert.True(grid.ReadOnly);
            Assert.False(grid.RowHeadersVisible);
            Assert.False(grid.AllowUserToAddRows);
            Assert.Equal(DataGridViewContentAlignment.MiddleCenter, grid.DefaultCellStyle.Alignment);
            Assert.Equal(DataGridViewAutoSizeColumnsMode.AllCells, grid.AutoSizeColumnsMode);
        }

        [Fact]
        public void ClearAllText_EmptiesTextAndComboBoxesOfOpenForms()
        {
            TextBox text = new TextBox { Text = "a" };
            ComboBox combo = new ComboBox { Text = "b" };
            Label label = new Label { Text = "c" };
            using (Form form = new Form())
            {
                form.Controls.AddRange(new Control[] { text, combo, label });
                // The form is shown so that it is among the open forms. The label keeps its text
                // because only text boxes and combo boxes are expected to be emptied.
                form.Show();
                MYSQL.ClearAllText();
                Assert.Equal("", text.Text);
                Assert.Equal("", combo.Text);
                Assert.Equal("c", label.Text);
            }
        }

        [Fact]
        public void MD5MY_Decode_ReadsBase64DateText_AndRefusesOtherText()
        {
            string stored = Convert.ToBase64String(Encoding.UTF8.GetBytes("2020-01-01 08:00:00"));
            Assert.Equal("2020-01-01 08:00:00", MD5MY.Decode(stored));
            Assert.Throws<FormatException>(() => MD5MY.Decode("2020-01-01 08:00:00"));
        }

        [Fact]
        public void ExplortEXcel_SaveFileName_WithoutADot_ReturnsBeforeExcel()
        {
            DataGridView grid = new DataGridView();
            grid.Columns.Add("a", "A");
            grid.Rows.Add("1");
            // Without a dot in the file name the call must return without leaving any box or
            // dialog open, so ClosedAfter gives null after its 1 s limit.
            Assert.Null(Boxes.ClosedAfter(1000, () => MYSQL.ExplortEXcel_SaveFileName("export", grid)));
        }
    }
}
