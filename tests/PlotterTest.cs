using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plotter.Tests
{
    /// <summary>
    /// ConfigLib and DbLib hold static state, so each test starts in a working folder of its own
    /// (configure.ini is read from there), with the default settings and an empty table.
    /// </summary>
    public abstract class PlotterTest
    {
        protected PlotterTest()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plotter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
            ConfigLib.BaudRate = "65500";
            ConfigLib.XAxis = 1;
            ConfigLib.YAxis = 5;
            ConfigLib.RFUnits = "mWM2";
            ConfigLib.LFMUnits = "mG";
            for (int i = 0; i < 16; i++)
                ConfigLib.Data[i] = i < 7;
            ConfigLib.DataCount = 7;
            DbLib.NewTable();
        }

        /// <summary>
        /// an 11-field line: the RF value, LFM 2, the other channels 0, then flag 1, which keeps them all
        /// </summary>
        protected static string Reading(string dateTime, double rf)
        {
            return "EMF-1,7,Lab," + dateTime + "," + rf + ",2,0,0,0,0,1";
        }
    }
}
