/*
 * Keeps parsed device readings in two shared static tables: the full set and a filtered copy that
 * all index lookups here read. NewTable must run first to build the column layout both tables
 * share. AddRow then parses each comma-separated line into one row appended to both tables, and
 * Filter later rebuilds the filtered copy from the full table. GetValue and the GetID overloads
 * map chart pixel positions, drag distances and timestamps back to row indexes of the filtered
 * table.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Globalization;

namespace Plotter
{
    internal class DbLib
    {
        /// <summary>
        /// Holds every parsed row; Filter reads from it without changing it, and only Clear or
        /// NewTable empties it.
        /// </summary>
        public static DataTable _table = new DataTable();
        /// <summary>
        /// Holds the rows that passed the last Filter, plus any added since; every row index used
        /// by GetValue and GetID refers to this table's row order.
        /// </summary>
        public static DataTable _searchedTable = new DataTable();

        /// <summary>
        /// new data table
        /// </summary>
        /// <returns></returns>
        public static DataTable NewTable()
        {
            // Replacing the table drops earlier rows and columns, so AddRow's positional value
            // list must match the layout built below.
            _table = new DataTable();
            _table.Columns.Add("Device Model"); // 0
            _table.Columns.Add("Device ID"); // 1
            _table.Columns.Add("Location"); //2
            _table.Columns.Add("Date"); //3
            _table.Columns.Add("Time"); //4
            foreach (string dataName in ConfigLib.DataNames)
            {
                // Each series column is typed double; AddRow passes sixteen series values, so
                // ConfigLib.DataNames needs sixteen names for its values to line up with the
                // layout, ending in the DateTime column.
                _table.Columns.Add(dataName, typeof(double)); //5~20
            }
            _table.Columns.Add("DateTime", typeof(DateTime)); // 21

            // Clone copies only the schema, so the filtered table starts empty with identical
            // columns; it is the table handed back to callers.
            _searchedTable = _table.Clone();
            return _searchedTable;
        }

        /// <summary>
        /// Clear data
        /// </summary>
        public static void Clear()
        {
            // Only rows are removed; the column layout from NewTable stays for the next load.
            _table.Rows.Clear();
            _searchedTable.Rows.Clear();
        }

        /// <summary>
        /// Add data row
        /// </summary>
        /// <param name="line">raw data line</param>
        /// <param name="bUpdate">
        /// true: add in realtime
        /// false: add after loaded file"
        /// </param>
        /// <returns></returns>
        public static bool AddRow(string line, bool bUpdate=true)
        {
            try
            {
                // Accepted field counts are 11 or 20, with one date-time field at index 3, and 12
                // or 14, with separate date and time fields at 3 and 4, which shifts every reading
                // one place right.
                string[] words = line.Split(',');
                string deviceModel = words[0].Trim();
                string deviceID = words[1].Trim();
                string location = words[2].Trim();
                DateTime dateTime;
                if (bUpdate)
                    dateTime = DateTime.Now;
                else
                    dateTime = DateTime.Parse(words[3].Trim());
                // Separate date and time fields override the timestamp even in realtime mode, so
                // only 11- and 20-field lines can get DateTime.Now.
                if (words.Length == 12 || words.Length == 14)
                    dateTime = DateTime.Parse(words[3].Trim() + " " + words[4].Trim());
                // These strings are the exact keys GetID(DateTime) searches, so both places must
                // keep the same formats.
                string date = dateTime.ToString("yyyy/MM/dd");
                string time = dateTime.ToString("HH:mm:ss");
                CultureInfo ci = new CultureInfo("en-US");
                double rfValue = 0;
                double lfmValue = 0;
                double lfeValue = 0;
                double lfhValue = 0;
                double lfeEHValue = 0;
                double lfhEHValue = 0;
                double flag = 0;
                if (words.Length != 12 && words.Length != 14)
                {
                    // The text "ovf" is tested first so it is never parsed; it and any reading of
                    // 2000 or more are stored as 2000, for example 2350 becomes 2000.
                    if (words[4].Trim() != "ovf" && Double.Parse(words[4].Trim(), ci) < 2000)
                        rfValue = Double.Parse(words[4].Trim(), ci);
                    else
                        rfValue = 2000;
                    lfmValue = Double.Parse(words[5].Trim(), ci);
                    lfeValue = Double.Parse(words[6].Trim(), ci);
                    lfhValue = Double.Parse(words[7].Trim(), ci);
                    lfeEHValue = Double.Parse(words[8].Trim(), ci);
                    lfhEHValue = Double.Parse(words[9].Trim(), ci);
                    flag = Double.Parse(words[10].Trim(), ci);
                }
                else
                {
                    if (words[5].Trim() != "ovf" && Double.Parse(words[5].Trim(), ci) < 2000)
                        rfValue = Double.Parse(words[5].Trim(), ci);
                    else
                        rfValue = 2000;
                    lfmValue = Double.Parse(words[6].Trim(), ci);
                    lfeValue = Double.Parse(words[7].Trim(), ci);
                    lfhValue = Double.Parse(words[8].Trim(), ci);
                    lfeEHValue = Double.Parse(words[9].Trim(), ci);
                    lfhEHValue = Double.Parse(words[10].Trim(), ci);
                    flag = Double.Parse(words[11].Trim(), ci);
                }

                // Conversion runs after the 2000 cap, so a capped reading is stored as the
                // converted form of 2000.
                if (ConfigLib.RFUnits == "V/m")
                {
                    rfValue = ConfigLib.ConvertMWM2_to_VM(rfValue);
                }
                if (ConfigLib.LFMUnits == "uT")
                {
                    lfmValue = ConfigLib.ConvertmG_to_uT(lfmValue);
                }
                // The flag selects which readings survive: 0 zeros lfm, lfe, lfh and lfeEH,
                // keeping rf and lfhEH; 2 zeros rf, lfe and lfeEH; 3 zeros rf, lfm and lfh; other
                // values keep all. The flag itself is stored as a series value.
                if (flag == 0)
                {
                    lfmValue = 0;
                    lfeValue = 0;
                    lfhValue = 0;
                    lfeEHValue = 0;
                }
                if (flag == 2)
                {
                    rfValue = 0;
                    lfeValue = 0;
                    lfeEHValue = 0;
                }
                if (flag == 3)
                {
                    rfValue = 0;
                    lfmValue = 0;
                    lfhValue = 0;
                }

                // Lines of 11, 12 or 14 fields get zeros for the nine extra series columns.
                if (words.Length == 11 || words.Length == 12 || words.Length == 14)
                {
                    _table.Rows.Add(deviceModel, deviceID, location, date, time, rfValue, lfmValue, lfeValue, lfhValue, lfeEHValue, lfhEHValue, flag, 0, 0, 0, 0, 0, 0, 0, 0, 0, dateTime);
                    _searchedTable.Rows.Add(deviceModel, deviceID, location, date, time, rfValue, lfmValue, lfeValue, lfhValue, lfeEHValue, lfhEHValue, flag, 0, 0, 0, 0, 0, 0, 0, 0, 0, dateTime);
                    return true;
                }
                else if (words.Length == 20)
                {
                    // The nine extra columns are stored as zero for 20-field lines as well; only
                    // fields 0 to 10 are read from them.
                    double lfeRing = 0;
                    double lfeDsp = 0;
                    double lfeFft = 0;
                    double lfeADC = 0;
                    double lfeMax = 0;
                    double lfeMin = 0;
                    double lfeAvg = 0;
                    double lfeRAvg = 0;
                    double lfeMedian = 0;
                    _table.Rows.Add(deviceModel, deviceID, location, date, time, rfValue, lfmValue, lfeValue, lfhValue, lfeEHValue, lfhEHValue, flag, lfeRing, lfeDsp, lfeFft, lfeADC, lfeMax, lfeMin, lfeAvg, lfeRAvg, lfeMedian, dateTime);
                    _searchedTable.Rows.Add(deviceModel, deviceID, location, date, time, rfValue, lfmValue, lfeValue, lfhValue, lfeEHValue, lfhEHValue, flag, lfeRing, lfeDsp, lfeFft, lfeADC, lfeMax, lfeMin, lfeAvg, lfeRAvg, lfeMedian, dateTime);
                    return true;
                }
            }
            catch
            {
            }
            // Reached for any other field count and whenever a split, index or parse step throws,
            // so the caller sees false for a malformed line.
            return false;
        }

        /// <summary>
        /// Get desired height(value) from data
        /// </summary>
        /// <param name="index">datagridview row id</param>
        /// <param name="size">panel size</param>
        /// <param name="point">mouse cursore position</param>
        /// <returns></returns>
        public static double GetValue(int index, Size size, Point point)
        {
            // Checking DataCount for zero keeps the interval below from being zero before it is
            // used as a divisor.
            if (_searchedTable.Rows.Count == 0 || ConfigLib.DataCount == 0)
                return -1;
            // Rows are drawn right to left, with row index at the panel's right edge, each as a
            // block of DataCount bars XAxis pixels wide. Example: width 800, XAxis 10 and
            // DataCount 2 give interval 20; X = 755 is 45 pixels from the edge, so row = index - 2
            // and offset = 45 - 40 = 5, bar 0 from the right, which becomes slot 1 below.
            int interval = ConfigLib.XAxis * ConfigLib.DataCount;
            int row = index - (size.Width - point.X) / interval;
            if (row < 0) return -1;
            // Offset is the cursor's distance from the right edge of that row's block; it is
            // negative only when the cursor lies past the panel's right edge.
            int offset = size.Width - point.X - (index - row) * interval;
            if (offset < 0)
                return -1;
            int dataIndex = offset / ConfigLib.XAxis;
            if (dataIndex >= ConfigLib.DataCount)
                return -1;
            // Bars are numbered from the right, so this flips the number to count from the left of
            // the block.
            dataIndex = ConfigLib.DataCount - dataIndex - 1;
            int slot = 0;
            // Slot counts only enabled series among the first seven, so a hidden series takes no
            // bar; column i + 5 skips the five text columns.
            for (int i = 0; i < 7; i++)
            {
                if (ConfigLib.Data[i])
                {
                    if (slot == dataIndex)
                    {
                        double value = (double)_searchedTable.Rows[row][i + 5];
                        // Bar height uses value times FormMain._interval divided by YAxis; the
                        // value is returned only when the cursor is below the bar's top, inside
                        // the bar.
                        int height = Convert.ToInt32(value * FormMain._interval / ConfigLib.YAxis);
                        if (point.Y > size.Height - height)
                            return value;
                        return -1;
                    }
                    slot++;
                }
            }
            return -1;
        }

        /// <summary>
        /// convert datagridview row index from a starting row index and a move distance
        /// </summary>
        /// <param name="index">starting row index</param>
        /// <param name="diff">distance</param>
        /// <returns>datagridview row index</returns>
        public static int GetID(int index, int diff)
        {
            if (_searchedTable.Rows.Count == 0 || ConfigLib.DataCount == 0)
                return -1;
            int interval = ConfigLib.XAxis * ConfigLib.DataCount;
            // Each full block of interval pixels dragged moves one row back and partial blocks are
            // dropped, e.g. interval 20 and diff 45 give index - 2; a negative diff moves forward.
            // The result is clamped to the filtered table's row range.
            int ret = index - diff / interval;
            if (ret < 0) return 0;
            else if (ret >= _searchedTable.Rows.Count) return _searchedTable.Rows.Count - 1;
            return ret;
        }

        /// <summary>
        /// convert datagridview row index from DateTime
        /// </summary>
        /// <param name="dateTime">DateTime</param>
        /// <returns>datagridview index</returns>
        public static int GetID(DateTime dateTime)
        {
            // Matches the Date and Time strings written by AddRow, so precision is one second and
            // the first of several rows in that second is returned.
            string filter = "Date='" + dateTime.ToString("yyyy/MM/dd") + "' AND Time='" + dateTime.ToString("HH:mm:ss") + "'";
            DataRow[] drows = _searchedTable.Select(filter);
            if (drows.Length == 0)
                return -1;
            return _searchedTable.Rows.IndexOf(drows[0]);
        }

        /// <summary>
        /// filter data
        /// </summary>
        /// <param name="searchFilter"></param>
        public static void Filter(SearchFilter searchFilter)
        {
            // Rows are rebuilt from the full table each time; copying ItemArray creates new rows,
            // since a DataRow belongs to one table.
            _searchedTable.Rows.Clear();
            if (searchFilter._IsAll)
            {
                foreach (DataRow dr in _table.Rows)
                {
                    _searchedTable.Rows.Add(dr.ItemArray);
                }
            }
            else
            {
                string filter = "";
                if (searchFilter._IsDateTime)
                {
                    if (searchFilter._IsFrom && searchFilter._IsTo)
                        filter = "DateTime>='" + searchFilter._FromDateTime + "' AND DateTime<='" + searchFilter._ToDateTime + "'";
                    else if (searchFilter._IsFrom)
                        filter = "DateTime>='" + searchFilter._FromDateTime + "'";
                    else if (searchFilter._IsTo)
                        filter = "DateTime<='" + searchFilter._ToDateTime + "'";
                    else
                    {
                        // With neither bound set, the range covers the whole day of _Date, from
                        // midnight up to but not including the next midnight.
                        DateTime day = new DateTime(searchFilter._Date.Year, searchFilter._Date.Month, searchFilter._Date.Day);
                        DateTime nextDay = day + new TimeSpan(1, 0, 0, 0);
                        filter = "DateTime>='" + day + "' AND DateTime<'" + nextDay + "'";
                    }
                }
                else
                {
                    filter = "";
                    // Builds an OR of "column >= _Value" across enabled series, so a row passes if
                    // any enabled series reaches the value; backslashes and closing brackets in
                    // names are escaped for the bracketed column syntax.
                    for (int i = 0; i < ConfigLib.DataNames.Length; i++)
                    {
                        if (ConfigLib.Data[i])
                        {
                            if (filter != "")
                                filter += " OR ";
                            filter += "[" + ConfigLib.DataNames[i].Replace("\\", "\\\\").Replace("]", "\\]") + "]>=" + searchFilter._Value;
                        }
                    }
                }
                // When no series is enabled the filter stays empty and Select returns every row.
                DataRow[] drows = _table.Select(filter);
                if (drows != null)
                {
                    foreach (DataRow dr in drows)
                    {
                        _searchedTable.Rows.Add(dr.ItemArray);
                    }
                }
            }
        }
    }

}
