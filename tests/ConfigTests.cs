/*
 * Checks the configure.ini round trip and the unit conversions. Each test runs in an empty folder
 * of its own with default settings set by PlotterTest, so it starts with no configure.ini.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Plotter.Tests
{
    public class ConfigTests : PlotterTest
    {
        [Fact]
        public void StartWritesTheDefaultsAndShowsTheTable()
        {
            // With no file in the fresh folder, LoadConfigure writes the defaults, and the next
            // line reads them back.
            ConfigLib.LoadConfigure();
            string[] lines = File.ReadAllLines("configure.ini");
            Assert.Contains("XAxis=1", lines);
            Assert.Contains("BaudRate=65500", lines);
            // By default the seventh channel is on and the eighth is off.
            Assert.Contains("Data7=True", lines);
            Assert.Contains("Data8=False", lines);
            using (FormMain form = new FormMain())
            {
                form.Show();
                // 22 columns, with the device model first and the reading's DateTime last.
                Assert.Equal(22, form._grid.Columns.Count);
                Assert.Equal("Device Model", form._grid.Columns[0].HeaderText);
                Assert.Equal("Data16", form._grid.Columns[20].HeaderText);
                Assert.Equal("DateTime", form._grid.Columns[21].HeaderText);
            }
        }

        [Fact]
        public void LoadConfigureSkipsAMalformedLineAndReadsOn()
        {
            // The first XAxis line does not parse and is skipped; the later XAxis=3 is still read.
            File.WriteAllLines("configure.ini", new[] { "XAxis=abc", "RFUnits=V/m", "Data3=False", "XAxis=3" });
            ConfigLib.LoadConfigure();
            Assert.Equal(3, ConfigLib.XAxis);
            // The keys count from 1, so Data3 sets Data[2], and DataCount drops from 7 to 6.
            Assert.False(ConfigLib.Data[2]);
            Assert.Equal(6, ConfigLib.DataCount);
            // The RF unit appears in the first channel's name.
            Assert.Equal("RF (V/m)", ConfigLib.DataNames[0]);
        }

        [Fact]
        public void SettingsOkSavesWhatTheNextStartReads()
        {
            using (FormSettings form = new FormSettings())
            {
                form.Show();
                form._baudRate.SelectedItem = "9600";
                form._xAxis.SelectedItem = "3";
                form._yAxis.SelectedItem = "0.1";
                form._rfUnits.SelectedItem = "V/m";
                form._lfmUnits.SelectedItem = "uT";
                form._data[2].Checked = false;
                ((Button)form.AcceptButton).PerformClick();
            }
            // Each setting is put back to its default before reloading, so the asserts below can
            // only pass if the values came from the saved file.
            ConfigLib.BaudRate = "65500";
            ConfigLib.XAxis = 1;
            ConfigLib.YAxis = 5;
            ConfigLib.RFUnits = "mWM2";
            ConfigLib.LFMUnits = "mG";
            ConfigLib.Data[2] = true;
            ConfigLib.LoadConfigure();
            Assert.Equal("9600", ConfigLib.BaudRate);
            Assert.Equal(3, ConfigLib.XAxis);
            Assert.Equal(0.1, ConfigLib.YAxis);
            Assert.Equal("V/m", ConfigLib.RFUnits);
            Assert.Equal("uT", ConfigLib.LFMUnits);
            Assert.False(ConfigLib.Data[2]);
            Assert.Equal(6, ConfigLib.DataCount);
        }

        [Fact]
        public void Conversions()
        {
            // 1000 mW/m² gives 19.4165 V/m; the reverse is compared to 1 decimal place only.
            Assert.Equal(19.4165, ConfigLib.ConvertMWM2_to_VM(1000));
            Assert.Equal(1000, ConfigLib.ConvertVM_to_MWM2(19.4165), 1);
            // 25 mG is 2.5 µT, a factor of 10 each way.
            Assert.Equal(2.5, ConfigLib.ConvertmG_to_uT(25));
            Assert.Equal(25, ConfigLib.ConvertuT_to_mG(2.5));
        }
    }
}
