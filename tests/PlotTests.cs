/*
 * Checks that the bar drawn for a reading and the value GetValue reports at a point agree, and how
 * GetID moves the right-edge row when the view is dragged. With XAxis 2 and seven channels, each
 * reading takes 14 pixels, the newest at the right edge.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Plotter.Tests
{
    public class PlotTests : PlotterTest
    {
        [Fact]
        public void HoverShowsTheValueOfTheBarDrawnUnderTheCursor()
        {
            // Bars two pixels wide, 14 per reading.
            ConfigLib.XAxis = 2;
            using (FormMain form = new FormMain())
            {
                form.Show();
                DbLib.AddRow(Reading("2026/12/13 10:00:00", 1), false);
                DbLib.AddRow(Reading("2026/12/13 10:00:01", 3), false);
                // Puts the newer reading at the plot's right edge.
                form.ShowRow(1);
                Size size = form._panel.ClientSize;
                Bitmap bitmap = new Bitmap(size.Width, size.Height);
                form._panel.DrawToBitmap(bitmap, new Rectangle(Point.Empty, size));
                // The newest reading takes the last 7 * 2 pixels; its RF bar, first, is 3 * 30 / 5 = 18 high.
                Point top = new Point(size.Width - 14, size.Height - 18);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(top.X, top.Y).ToArgb());
                // The pixel just above is not part of the bar.
                Assert.NotEqual(Color.Red.ToArgb(), bitmap.GetPixel(top.X, top.Y - 1).ToArgb());
                // Panel_MouseMove adds 1 to X and Y before calling GetValue, so the top pixel of
                // the bar reports 3 and the pixel above it reports nothing.
                form.Panel_MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, top.X, top.Y, 0));
                Assert.Equal("3", form._valueLabel.Text);
                form.Panel_MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, top.X, top.Y - 1, 0));
                Assert.Equal("", form._valueLabel.Text);
            }
        }

        [Fact]
        public void GetValueFindsTheBarUnderAPoint()
        {
            ConfigLib.XAxis = 2;
            // 140 pixels wide is room for ten readings of 14 pixels.
            Size size = new Size(140, 100);
            // An empty table gives -1.
            Assert.Equal(-1, DbLib.GetValue(0, size, new Point(127, 99)));
            DbLib.AddRow(Reading("2026/12/13 10:00:00", 1), false);
            DbLib.AddRow(Reading("2026/12/13 10:00:01", 3), false);
            // on the newest reading's RF bar, 18 pixels high, and above it
            Assert.Equal(3, DbLib.GetValue(1, size, new Point(127, 99)));
            Assert.Equal(-1, DbLib.GetValue(1, size, new Point(127, 50)));
            // the older reading's RF bar, then left of the oldest reading
            Assert.Equal(1, DbLib.GetValue(1, size, new Point(113, 99)));
            Assert.Equal(-1, DbLib.GetValue(1, size, new Point(111, 99)));
            // with RF disabled the first slot is LFM's
            ConfigLib.Data[0] = false;
            ConfigLib.DataCount = 6;
            // The test keeps DataCount matching Data by hand; with six channels the newest slot is
            // 128..139, and its first bar is LFM with value 2.
            Assert.Equal(2, DbLib.GetValue(1, size, new Point(129, 99)));
            // with no channel enabled there is no bar
            ConfigLib.DataCount = 0;
            // Zero channels means a zero-width slot, so no point lands on a bar.
            Assert.Equal(-1, DbLib.GetValue(1, size, new Point(129, 99)));
        }

        [Fact]
        public void GetIdClampsTheDraggedViewToTheRows()
        {
            // With no rows there is nothing to show.
            Assert.Equal(-1, DbLib.GetID(0, 0));
            DbLib.AddRow(Reading("2026/12/13 10:00:00", 1), false);
            DbLib.AddRow(Reading("2026/12/13 10:00:01", 3), false);
            // Dragging right moves toward older rows: 7 pixels, half a 14-pixel reading, already
            // moves from row 1 to row 0.
            Assert.Equal(0, DbLib.GetID(1, 7));
            // Long drags are held to the first and last rows.
            Assert.Equal(0, DbLib.GetID(1, 1000));
            Assert.Equal(1, DbLib.GetID(1, -1000));
            ConfigLib.DataCount = 0;
            // With no channel enabled a reading has no width, and GetID gives -1.
            Assert.Equal(-1, DbLib.GetID(1, 7));
        }
    }
}
