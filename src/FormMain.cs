using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Plotter
{
    /// <summary>
    /// main window: the bar plot above the table of readings
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// pixel step between the plot's horizontal grid lines; each step stands for ConfigLib.YAxis units
        /// </summary>
        public static int _interval = 30;

        /// <summary>
        /// one colour for each of the first seven channels
        /// </summary>
        private static Brush[] _brushes = new Brush[] { Brushes.Red, Brushes.Blue, Brushes.Green, Brushes.Orange,
                                                        Brushes.Purple, Brushes.Brown, Brushes.Teal };

        internal Panel _panel = new Panel();
        internal DataGridView _grid = new DataGridView();
        internal ToolStripStatusLabel _status = new ToolStripStatusLabel();
        internal ToolStripStatusLabel _valueLabel = new ToolStripStatusLabel();
        internal ToolStripTextBox _listenPortBox = new ToolStripTextBox();
        private ToolStripComboBox _portBox = new ToolStripComboBox();
        private ToolStripButton _connectButton = new ToolStripButton("Connect");
        private ToolStripButton _listenButton = new ToolStripButton("Listen");
        private ToolStrip _netToolbar = new ToolStrip();

        /// <summary>
        /// grid row shown at the plot's right edge, -1 for none
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// _index and cursor X when the mouse button went down, for dragging
        /// </summary>
        private int _pressIndex = -1;
        private int _pressX = 0;
        /// <summary>
        /// live lines that DbLib.AddRow refused
        /// </summary>
        private int _refused = 0;
        private SerialPort _serialPort;
        private TcpListener _listener;

        /// <summary>
        /// build menu, toolbars, plot panel, grid and status bar
        /// </summary>
        public FormMain()
        {
            Text = "Plotter";
            Size = new Size(900, 650);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&Open...", null, Open_Click);
            file.DropDownItems.Add("&Clear", null, Clear_Click);
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            menu.Items.Add(file);
            menu.Items.Add("&Search...", null, Search_Click);
            menu.Items.Add("Se&ttings...", null, Settings_Click);

            ToolStrip toolbar = new ToolStrip();
            _portBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _portBox.Items.AddRange(SerialPort.GetPortNames());
            if (!_portBox.Items.Contains(ConfigLib.PortName))
                _portBox.Items.Add(ConfigLib.PortName);
            _portBox.SelectedItem = ConfigLib.PortName;
            _portBox.SelectedIndexChanged += (s, e) => ConfigLib.PortName = (string)_portBox.SelectedItem;
            _connectButton.Click += Connect_Click;
            toolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Port"), _portBox, _connectButton });

            _listenPortBox.Text = ConfigLib.ListenPort.ToString();
            _listenButton.Click += Listen_Click;
            _netToolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Listen port"), _listenPortBox, _listenButton });

            _panel.Dock = DockStyle.Top;
            _panel.Height = 300;
            _panel.BackColor = Color.White;
            _panel.Paint += Panel_Paint;
            _panel.Resize += (s, e) => _panel.Invalidate();
            _panel.MouseDown += (s, e) => { _pressIndex = _index; _pressX = e.X; };
            _panel.MouseMove += Panel_MouseMove;

            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.AllowUserToAddRows = false;
            _grid.AllowUserToDeleteRows = false;
            _grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _grid.MultiSelect = false;
            // Grid row indexes are rows of DbLib._searchedTable, so the grid is never sorted.
            _grid.ColumnAdded += (s, e) => e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
            _grid.CurrentCellChanged += (s, e) =>
            {
                _index = _grid.CurrentRow == null ? -1 : _grid.CurrentRow.Index;
                _panel.Invalidate();
            };
            _grid.DataSource = DbLib.NewTable();

            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[] { _status, _valueLabel });

            Controls.AddRange(new Control[] { _grid, _panel, _netToolbar, toolbar, menu, statusStrip });
            MainMenuStrip = menu;
            ApplySettings();
        }

        /// <summary>
        /// show the network toolbar, lock the port choice and redraw as ConfigLib says
        /// </summary>
        private void ApplySettings()
        {
            _netToolbar.Visible = ConfigLib.NetWorkToolbar;
            _portBox.Enabled = !ConfigLib.FixedPort;
            _panel.Invalidate();
        }

        /// <summary>
        /// show a row of the shown table in the grid and at the plot's right edge, and redraw;
        /// called after rows are added, filtered or cleared
        /// </summary>
        /// <param name="row">row index, -1 for none</param>
        internal void ShowRow(int row)
        {
            if (row >= 0 && row < _grid.Rows.Count)
                _grid.CurrentCell = _grid.Rows[row].Cells[0];
            _panel.Invalidate();
        }

        /// <summary>
        /// grid lines every _interval pixels, then the readings from _index at the right edge
        /// leftward, laid out as DbLib.GetValue reads them back
        /// </summary>
        private void Panel_Paint(object sender, PaintEventArgs e)
        {
            Size size = _panel.ClientSize;
            for (int step = 0; step * _interval < size.Height; step++)
            {
                int y = size.Height - step * _interval;
                e.Graphics.DrawLine(Pens.LightGray, 0, y, size.Width, y);
                e.Graphics.DrawString((step * ConfigLib.YAxis).ToString(), Font, Brushes.Gray, 0, y - Font.Height);
            }
            int interval = ConfigLib.XAxis * ConfigLib.DataCount;
            for (int row = _index; row >= 0 && interval > 0 && (_index - row) * interval < size.Width; row--)
            {
                int x = size.Width - (_index - row + 1) * interval;
                for (int i = 0; i < 7; i++)
                {
                    if (ConfigLib.Data[i])
                    {
                        double value = (double)DbLib._searchedTable.Rows[row][i + 5];
                        int height = Convert.ToInt32(value * _interval / ConfigLib.YAxis);
                        e.Graphics.FillRectangle(_brushes[i], x, size.Height - height, ConfigLib.XAxis, height);
                        x += ConfigLib.XAxis;
                    }
                }
            }
        }

        /// <summary>
        /// dragging moves the view; hovering shows the value under the cursor
        /// </summary>
        internal void Panel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                ShowRow(DbLib.GetID(_pressIndex, e.X - _pressX));
            // GetValue measures to the far corner of the pixel under the cursor.
            double value = DbLib.GetValue(_index, _panel.ClientSize, new Point(e.X + 1, e.Y + 1));
            _valueLabel.Text = value < 0 ? "" : value.ToString();
        }

        /// <summary>
        /// File > Open...
        /// </summary>
        private void Open_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OpenFile(dialog.FileName);
            }
        }

        /// <summary>
        /// add each line of a file of readings; refused lines are skipped and counted
        /// </summary>
        internal void OpenFile(string path)
        {
            int added = 0;
            int skipped = 0;
            foreach (string line in File.ReadAllLines(path))
            {
                if (DbLib.AddRow(line, false))
                    added++;
                else
                    skipped++;
            }
            _status.Text = added + " rows added, " + skipped + " lines skipped";
            ShowRow(DbLib._searchedTable.Rows.Count - 1);
        }

        /// <summary>
        /// File > Clear
        /// </summary>
        internal void Clear_Click(object sender, EventArgs e)
        {
            DbLib.Clear();
            ShowRow(-1);
        }

        /// <summary>
        /// Search...
        /// </summary>
        private void Search_Click(object sender, EventArgs e)
        {
            using (FormSearch form = new FormSearch())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    ApplyFilter(form._searchFilter);
            }
        }

        /// <summary>
        /// filter the shown table; stay on the reading shown before while it is there, else go to
        /// the newest
        /// </summary>
        internal void ApplyFilter(SearchFilter searchFilter)
        {
            object shown = _index >= 0 ? DbLib._searchedTable.Rows[_index]["DateTime"] : null;
            DbLib.Filter(searchFilter);
            int row = shown == null ? -1 : DbLib.GetID((DateTime)shown);
            ShowRow(row >= 0 ? row : DbLib._searchedTable.Rows.Count - 1);
        }

        /// <summary>
        /// Settings...
        /// </summary>
        private void Settings_Click(object sender, EventArgs e)
        {
            using (FormSettings form = new FormSettings())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                    ApplySettings();
            }
        }

        /// <summary>
        /// open the serial port with the configured settings, or close it
        /// </summary>
        private void Connect_Click(object sender, EventArgs e)
        {
            if (_serialPort != null)
            {
                _serialPort.Close();
                _serialPort = null;
                _connectButton.Text = "Connect";
                return;
            }
            try
            {
                SerialPort port = new SerialPort(ConfigLib.PortName, Int32.Parse(ConfigLib.BaudRate),
                    (Parity)Enum.Parse(typeof(Parity), ConfigLib.Parity), Int32.Parse(ConfigLib.DataBits),
                    (StopBits)Int32.Parse(ConfigLib.StopBits));
                port.Open();
                _serialPort = port;
                _connectButton.Text = "Disconnect";
                StartReading(port.BaseStream);
            }
            catch (Exception ex)
            {
                _status.Text = ex.Message;
            }
        }

        /// <summary>
        /// listen for meters on the port in the box, kept in ConfigLib.ListenPort, or stop
        /// </summary>
        internal void Listen_Click(object sender, EventArgs e)
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
                _listenButton.Text = "Listen";
                return;
            }
            try
            {
                int port = Int32.Parse(_listenPortBox.Text);
                TcpListener listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                _listener = listener;
                _listenButton.Text = "Stop";
                ConfigLib.ListenPort = port;
                ConfigLib.SaveConfigure();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                            StartReading(listener.AcceptTcpClient().GetStream());
                    }
                    catch (Exception)
                    {
                        // Stop ends the wait.
                    }
                }) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                _status.Text = ex.Message;
            }
        }

        /// <summary>
        /// hand each line of a meter's stream to the UI thread, until the stream or the window closes
        /// </summary>
        private void StartReading(Stream stream)
        {
            new Thread(() =>
            {
                try
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                            BeginInvoke(new Action<string>(AddLine), line);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// add a live reading, stamped now, and follow the newest
        /// </summary>
        private void AddLine(string line)
        {
            if (!DbLib.AddRow(line))
                _refused++;
            _status.Text = "Refused lines: " + _refused;
            ShowRow(DbLib._searchedTable.Rows.Count - 1);
        }
    }
}
