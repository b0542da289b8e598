/*
 * Builds a two-column table with one row per setting, each filled from ConfigLib's current value;
 * OK copies every control back into ConfigLib and saves configure.ini. The combo lists only allow
 * listed entries, and AddCombo adds the current value when a list lacks it, so each combo has a
 * selection that OK can cast and parse. FormMain applies the result through ApplySettings only
 * after ShowDialog returns OK, and ConfigTests checks that a later LoadConfigure reads back what
 * OK saved.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Plotter
{
    /// <summary>
    /// settings dialog; OK stores the choices in ConfigLib and saves them
    /// </summary>
    public class FormSettings : Form
    {
        private TableLayoutPanel _table = new TableLayoutPanel();
        /// <summary>
        /// Internal so tests can set the selections before pressing OK.
        /// </summary>
        internal ComboBox _baudRate, _parity, _dataBits, _stopBits, _xAxis, _yAxis, _rfUnits, _lfmUnits;
        internal CheckBox _fixedPort, _netWorkToolbar;
        /// <summary>
        /// Only the first seven of ConfigLib.Data's entries get a box, matching the seven channels
        /// FormMain plots.
        /// </summary>
        internal CheckBox[] _data = new CheckBox[7];

        /// <summary>
        /// one row for each setting, showing its current value
        /// </summary>
        public FormSettings()
        {
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            AutoSize = true;
            _table.ColumnCount = 2;
            _table.AutoSize = true;
            // Each list comes from ConfigLib, together with the setting's current text.
            _baudRate = AddCombo("Baud rate", ConfigLib._baudRates, ConfigLib.BaudRate);
            _parity = AddCombo("Parity", ConfigLib._parities, ConfigLib.Parity);
            _dataBits = AddCombo("Data bits", ConfigLib._dataBits, ConfigLib.DataBits);
            _stopBits = AddCombo("Stop bits", ConfigLib._stopBits, ConfigLib.StopBits);
            // The lists are written with a period, so the axes are shown and read the same way.
            _xAxis = AddCombo("X axis", ConfigLib._xAxises, ConfigLib.XAxis.ToString());
            // Invariant culture keeps 0.1 written as "0.1" under a comma-decimal culture, matching
            // the list text and the parse at OK.
            _yAxis = AddCombo("Y axis", ConfigLib._yAxises, ConfigLib.YAxis.ToString(CultureInfo.InvariantCulture));
            _rfUnits = AddCombo("RF units", new string[] { "mWM2", "V/m" }, ConfigLib.RFUnits);
            _lfmUnits = AddCombo("LFM units", new string[] { "mG", "uT" }, ConfigLib.LFMUnits);
            _fixedPort = AddCheck("Fixed port", ConfigLib.FixedPort);
            _netWorkToolbar = AddCheck("Network toolbar", ConfigLib.NetWorkToolbar);
            // Each check box is titled with the channel's current name from ConfigLib.DataNames.
            for (int i = 0; i < 7; i++)
                _data[i] = AddCheck(ConfigLib.DataNames[i], ConfigLib.Data[i]);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += ButtonOK_Click;
            // Every AddCheck spans both columns and every AddCombo adds a label and a combo, so OK
            // and Cancel share the final row.
            _table.Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(_table);
        }

        /// <summary>
        /// a titled choice list showing the current value, also when the list lacks it
        /// </summary>
        private ComboBox AddCombo(string title, string[] items, string value)
        {
            // DropDownList allows no typing, so the selection is always a listed item or the value
            // added below.
            ComboBox combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(items);
            // A stored value outside the list, such as an unlisted baud rate, is still shown and
            // is saved back unchanged at OK.
            if (!combo.Items.Contains(value))
                combo.Items.Add(value);
            combo.SelectedItem = value;
            _table.Controls.AddRange(new Control[] { new Label { Text = title, AutoSize = true }, combo });
            return combo;
        }

        /// <summary>
        /// a check box on a row of its own
        /// </summary>
        private CheckBox AddCheck(string title, bool value)
        {
            CheckBox check = new CheckBox { Text = title, Checked = value, AutoSize = true };
            _table.Controls.Add(check);
            // Spanning both columns keeps the two-per-row pairing of later controls intact.
            _table.SetColumnSpan(check, 2);
            return check;
        }

        /// <summary>
        /// store the choices and save configure.ini
        /// </summary>
        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // The serial settings stay as text; FormMain's Connect_Click parses them when it opens
            // the port.
            ConfigLib.BaudRate = (string)_baudRate.SelectedItem;
            ConfigLib.Parity = (string)_parity.SelectedItem;
            ConfigLib.DataBits = (string)_dataBits.SelectedItem;
            ConfigLib.StopBits = (string)_stopBits.SelectedItem;
            ConfigLib.XAxis = Int32.Parse((string)_xAxis.SelectedItem);
            // Parsed with the same invariant culture used to show it, so "0.1" gives 0.1.
            ConfigLib.YAxis = Double.Parse((string)_yAxis.SelectedItem, CultureInfo.InvariantCulture);
            ConfigLib.RFUnits = (string)_rfUnits.SelectedItem;
            ConfigLib.LFMUnits = (string)_lfmUnits.SelectedItem;
            ConfigLib.FixedPort = _fixedPort.Checked;
            ConfigLib.NetWorkToolbar = _netWorkToolbar.Checked;
            for (int i = 0; i < 7; i++)
                ConfigLib.Data[i] = _data[i].Checked;
            // ConfigTests shows the saved file is what the next LoadConfigure reads.
            ConfigLib.SaveConfigure();
        }
    }
}
