/*
 * Covers how DbLib.AddRow reads each line layout and refuses others, the capping, unit conversion
 * and flag masking done as rows are added, and how Filter and GetID work on the shown table,
 * partly through FormMain. Every test starts with an empty table and the default settings, so the
 * expected values follow from the lines each test adds.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Plotter.Tests
{
    public class TableTests : PlotterTest
    {
        /// <summary>
        /// Columns 5 to 10 hold the first six channel values as doubles, the same columns FormMain
        /// reads as i + 5.
        /// </summary>
        private static double[] Values(int row)
        {
            return DbLib._table.Rows[row].ItemArray.Skip(5).Take(6).Cast<double>().ToArray();
        }

        [Fact]
        public void OpenAddsEachLayoutAndSkipsBadLinesThenClearEmpties()
        {
            // Four layouts that are added: 11 fields with date and time together, 12 with them
            // apart, 14, and 20; then one line that is skipped.
            File.WriteAllLines("readings.txt", new[]
            {
                Reading("2026/12/13 10:00:00", 1),
                "EMF-1,7,Lab,2026/12/13,10:00:01,1,2,3,4,5,6,1",
                "EMF-1,7,Lab,2026/12/13,10:00:02,1,2,3,4,5,6,1,0,0",
                Reading("2026/12/13 10:00:03", 1) + ",0,0,0,0,0,0,0,0,0",
                "garbled",
            });
            using (FormMain form = new FormMain())
            {
                form.Show();
                form.OpenFile(Path.GetFullPath("readings.txt"));
                // Only the garbled line is skipped.
                Assert.Equal("4 rows added, 1 lines skipped", form._status.Text);
                Assert.Equal(4, form._grid.Rows.Count);
                // After a file is opened the newest row is current.
                Assert.Equal(3, form._grid.CurrentRow.Index);
                // Clear empties the grid and the full table alike.
                form.Clear_Click(null, EventArgs.Empty);
                Assert.Equal(0, form._grid.Rows.Count);
                Assert.Equal(0, DbLib._table.Rows.Count);
            }
        }

        [Fact]
        public void AddRowCapsAndConvertsOnEntry()
        {
            // The RF field "ovf" is stored as 2000, the same value an explicit 2000 keeps in row
            // 1.
            DbLib.AddRow("EMF-1,7,Lab,2026/12/13 10:00:00,ovf,25,3,4,5,6,1", false);
            DbLib.AddRow(Reading("2026/12/13 10:00:01", 2000), false);
            // Units are read when a row is added, so only the third row is converted: 1000 mW/m²
            // to 19.4165 V/m and 25 mG to 2.5 µT, with the other channels unchanged.
            ConfigLib.RFUnits = "V/m";
            ConfigLib.LFMUnits = "uT";
            DbLib.AddRow("EMF-1,7,Lab,2026/12/13 10:00:02,1000,25,3,4,5,6,1", false);
            Assert.Equal(new double[] { 2000, 25, 3, 4, 5, 6 }, Values(0));
            Assert.Equal(2000, Values(1)[0]);
            Assert.Equal(new double[] { 19.4165, 2.5, 3, 4, 5, 6 }, Values(2));
        }

        [Fact]
        public void AddRowKeepsTheChannelsOfItsFlag()
        {
            // The flag picks which channels keep their value and the rest become 0: flag 0 keeps
            // channels 1 and 6, flag 2 keeps 2, 4 and 6, flag 3 keeps 3, 5 and 6; the flag 1 used
            // by Reading keeps all.
            foreach (int flag in new[] { 0, 2, 3 })
                DbLib.AddRow("EMF-1,7,Lab,2026/12/13 10:00:00,1,2,3,4,5,6," + flag, false);
            Assert.Equal(new double[] { 1, 0, 0, 0, 0, 6 }, Values(0));
            Assert.Equal(new double[] { 0, 2, 0, 4, 0, 6 }, Values(1));
            Assert.Equal(new double[] { 0, 0, 3, 0, 5, 6 }, Values(2));
        }

        [Fact]
        public void AddRowTakesTheTimeByLayoutAndRefusesOthers()
        {
            // The one-argument call is the live form of AddRow; each of the three layouts is
            // accepted.
            Assert.True(DbLib.AddRow("EMF-1,7,Lab,2020/01/02,03:04:05,1,2,3,4,5,6,1"));
            Assert.True(DbLib.AddRow("EMF-1,7,Lab,2020/01/02,03:04:06,1,2,3,4,5,6,1,0,0"));
            Assert.True(DbLib.AddRow(Reading("2020/01/02 03:04:07", 1)));
            // The 12-field line keeps its own date and time in the Date and Time columns.
            Assert.Equal("2020/01/02 03:04:05", DbLib._table.Rows[0]["Date"] + " " + DbLib._table.Rows[0]["Time"]);
            Assert.Equal("03:04:06", DbLib._table.Rows[1]["Time"]);
            // The live 11-field row is stamped today, not with the date in the line.
            Assert.Equal(DateTime.Today, ((DateTime)DbLib._table.Rows[2]["DateTime"]).Date);
            // Twelve fields with date and time in one field fit no layout and are refused, as is a
            // non-numeric channel value; neither adds a row.
            Assert.False(DbLib.AddRow(Reading("2026/12/13 10:00:00", 1) + ",0"));
            Assert.False(DbLib.AddRow("EMF-1,7,Lab,2026/12/13 10:00:00,1,x,3,4,5,6,1", false));
            Assert.Equal(3, DbLib._table.Rows.Count);
        }

        [Fact]
        public void SearchStaysOnTheShownReadingWhileItIsThere()
        {
            using (FormMain form = new FormMain())
            {
                form.Show();
                // Four readings with RF 2, 5, 9 and 12; LFM is 2 in each, below both thresholds
                // used here.
                foreach (int rf in new[] { 2, 5, 9, 12 })
                    DbLib.AddRow(Reading("2026/12/13 10:00:" + rf.ToString("00"), rf), false);
                // The reading with RF 5 is shown before filtering.
                form.ShowRow(1);
                using (FormSearch search = new FormSearch())
                {
                    search.Show();
                    search._value.Checked = true;
                    // Choosing Value clears All, and the filter keeps readings of 5 or more, so RF
                    // 5, now row 0, stays current.
                    search._threshold.Value = 5;
                    ((Button)search.AcceptButton).PerformClick();
                    form.ApplyFilter(search._searchFilter);
                }
                Assert.Equal(3, form._grid.Rows.Count);
                Assert.Equal(0, form._grid.CurrentRow.Index);
                // A threshold of 6 drops the shown reading, so the view goes to the newest of the
                // two rows left.
                form.ApplyFilter(new SearchFilter { _IsAll = false, _Value = 6 });
                Assert.Equal(2, form._grid.Rows.Count);
                Assert.Equal(1, form._grid.CurrentRow.Index);
            }
        }

        [Fact]
        public void FilterModesAndGetIdByTime()
        {
            DbLib.AddRow(Reading("2026/12/12 23:59:59", 2), false);
            DbLib.AddRow(Reading("2026/12/13 10:00:00", 5), false);
            DbLib.AddRow(Reading("2026/12/13 12:00:00", 9), false);
            DbLib.AddRow(Reading("2026/12/14 00:00:00", 12), false);
            DateTime ten = new DateTime(2026, 12, 13, 10, 0, 0);
            DateTime noon = new DateTime(2026, 12, 13, 12, 0, 0);
            // Filters, then counts the rows of the shown table.
            Func<SearchFilter, int> count = filter =>
            {
                DbLib.Filter(filter);
                return DbLib._searchedTable.Rows.Count;
            };
            Assert.Equal(4, count(new SearchFilter { _IsAll = true }));
            // GetID finds the row with exactly that time; a second later matches none.
            Assert.Equal(2, DbLib.GetID(noon));
            Assert.Equal(-1, DbLib.GetID(noon.AddSeconds(1)));
            // Both bounds are inclusive: 10:00 and 12:00 match.
            Assert.Equal(2, count(new SearchFilter { _IsAll = false, _IsDateTime = true, _IsFrom = true, _FromDateTime = ten, _IsTo = true, _ToDateTime = noon }));
            Assert.Equal(2, count(new SearchFilter { _IsAll = false, _IsDateTime = true, _IsFrom = true, _FromDateTime = noon }));
            Assert.Equal(2, count(new SearchFilter { _IsAll = false, _IsDateTime = true, _IsTo = true, _ToDateTime = ten }));
            // The whole day of the 13th takes 10:00 and 12:00 and leaves out 23:59:59 the day
            // before and midnight at its end.
            Assert.Equal(2, count(new SearchFilter { _IsAll = false, _IsDateTime = true, _Date = noon }));
            // GetID searches the filtered table, where 10:00 is now row 0.
            Assert.Equal(0, DbLib.GetID(ten));
            Assert.Equal(2, count(new SearchFilter { _IsAll = false, _Value = 9 }));
            ConfigLib.Data[0] = false;
            // With RF disabled only LFM, 2 in every row, is compared, so no row reaches 9.
            Assert.Equal(0, count(new SearchFilter { _IsAll = false, _Value = 9 }));
            for (int i = 0; i < 16; i++)
                ConfigLib.Data[i] = false;
            // With every channel disabled the value filter keeps all four rows.
            Assert.Equal(4, count(new SearchFilter { _IsAll = false, _Value = 9 }));
        }
    }
}
