/*
 * Drives the live network path end to end: the form listens on a free port, a client sends meter
 * lines, and the test pumps UI messages until the refused count shows, then checks the rows, their
 * time stamps and the saved port.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Plotter.Tests
{
    public class LiveTests : PlotterTest
    {
        [Fact]
        public void ListenerAddsTheMetersLinesStampedNow()
        {
            // Port 0 makes the system choose a free port; the probe is stopped so the form can
            // bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Starting a second early gives the range check below some slack.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (FormMain form = new FormMain())
            {
                form.Show();
                form._listenPortBox.Text = port.ToString();
                form.Listen_Click(null, EventArgs.Empty);
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                using (StreamWriter writer = new StreamWriter(client.GetStream()))
                {
                    // The two good lines carry a date of 2000, yet the live path stamps them with
                    // the current time (checked below); the garbled line is the one refused.
                    writer.Write(Reading("2000/01/01 00:00:00", 1) + "\r\n" + Reading("2000/01/01 00:00:00", 2) + "\r\ngarbled\r\n");
                    writer.Flush();
                    // Lines reach the form through BeginInvoke, so the messages must be pumped;
                    // the wait ends after 10 s.
                    for (DateTime until = DateTime.Now.AddSeconds(10); form._status.Text != "Refused lines: 1" && DateTime.Now < until; Thread.Sleep(10))
                        Application.DoEvents();
                }
                // A second click stops the listener.
                form.Listen_Click(null, EventArgs.Empty);
                Assert.Equal("Refused lines: 1", form._status.Text);
                Assert.Equal(2, form._grid.Rows.Count);
                Assert.Equal(1, form._grid.CurrentRow.Index);
                Assert.InRange((DateTime)DbLib._table.Rows[0]["DateTime"], start, DateTime.Now);
                Assert.Equal(port, ConfigLib.ListenPort);
            }
        }
    }
}
