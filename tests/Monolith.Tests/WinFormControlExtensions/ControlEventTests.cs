using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WinFormControlExtensions;
using Xunit;

namespace Monolith.Tests.WinFormControlExtensions
{
    /// <summary>
    /// Drives each control through its own input handlers, as the message loop would.
    /// </summary>
    public class ControlEventTests
    {
        static void Raise(Control c, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
        }

        static MouseEventArgs Left(int x, int y)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        [Fact]
        public void SimplerForm_ButtonsMinimiseMaximiseAndClose()
        {
            using (var f = new SimplerForm())
            {
                // Xvfb has no window manager to change a shown window's state, so the state
                // buttons are pressed before the form is shown.
                Raise(f.buttonmax, "OnMouseClick", Left(1, 1));
                Assert.Equal(FormWindowState.Maximized, f.WindowState);
                Raise(f.buttonmax, "OnMouseClick", Left(1, 1));
                Assert.Equal(FormWindowState.Normal, f.WindowState);
                Raise(f.buttonMin, "OnMouseClick", Left(1, 1));
                Assert.Equal(FormWindowState.Minimized, f.WindowState);

                f.WindowState = FormWindowState.Normal;
                f.Show();
                Application.DoEvents();
                Assert.True(f.Visible);
                Assert.Equal(new Point(1, f.Height - 18 - f.NCBorder), f.buttonKill.Location);

                f.CloseButtonCloses = false;
                Raise(f.buttonKill, "OnMouseClick", Left(1, 1));
                Assert.False(f.IsDisposed);
                f.CloseButtonCloses = true;
                Raise(f.buttonKill, "OnMouseClick", Left(1, 1));
                Application.DoEvents();
                Assert.True(f.IsDisposed);
            }
        }

        [Fact]
        public void CListBox_ClickRaisesItemSelectedForTheItemUnderTheScrolledPointer()
        {
            using (var f = new Form())
            {
                // The bar, and with it the scroll offset, counts only on a shown list.
                var lb = new CListBox { Parent = f, Height = 100 };
                f.Show();
                var a = lb.AddItem(null, null, "a", "", 0);
                var b = lb.AddItem(null, null, "b", "", 1);
                lb.AddItem(null, null, "c", "", 2);
                var got = new List<ctr_listboxitem>();
                lb.ItemSelected += (s, e) => got.Add(e.Item);

                // Three 40-pixel rows overflow the box; scrolled by 5, y 36 lies on row b.
                lb.SBar.Y0 = 5;
                Raise(lb, "OnMouseDown", Left(20, 36));
                Raise(lb, "OnMouseDown", Left(20, 36));

                Assert.Equal(new[] { b }, got);
                Assert.Same(b, lb.SelectedItem);
                Assert.False(a.IsSelected);
            }
        }

        [Fact]
        public void CScrollBar_MouseRaisesValueChangedWithThePointerValue()
        {
            var sb = new CScrollBar { Width = 200, Max = 10 };
            var got = new List<double>();
            sb.ValueChanged += (s, e) => got.Add(e.Value);

            Raise(sb, "OnMouseDown", Left(50, 5));
            sb.IsInteger = true;
            Raise(sb, "OnMouseDown", Left(130, 5));

            // 6.5 rounds half to even in integer mode.
            Assert.Equal(new[] { 2.5, 6.0 }, got);
        }

        [Fact]
        public void CSideScrollBar_PageClickRaisesScrolledWithTheClampedOffset()
        {
            var sb = new CSideScrollBar { Height = 200 };
            sb.ContainerHeight = 250;
            sb.ContentHeight = 1000;
            var got = new List<float>();
            sb.Scrolled += (s, e) => got.Add(e.Y0);

            Raise(sb, "OnMouseDown", Left(2, 150));
            sb.Y0 = 700;
            Raise(sb, "OnMouseDown", Left(2, 195));

            Assert.Equal(new[] { 250f, 750f }, got);
        }

        [Fact]
        public void CTextBox_EnterRaisesTextEnteredAndEscapeCancels()
        {
            var tb = new CTextBox { Text = "12" };
            var got = new List<TextEnteredEventArgs>();
            tb.TextEntered += (s, e) => got.Add(e);

            Raise(tb, "OnKeyDown", new KeyEventArgs(Keys.Enter));
            Raise(tb, "OnKeyDown", new KeyEventArgs(Keys.Escape));

            Assert.Equal(2, got.Count);
            Assert.Equal("12", got[0].Text);
            Assert.False(got[0].Cancel);
            Assert.True(got[1].Cancel);
            Assert.Equal("12", tb.Value);
        }

        [Fact]
        public void CColor_ClickOnRedBarRaisesValueChangedWithTheNewColour()
        {
            var c = new CColor { Size = new Size(100, 50) };
            c.UpdateRectangles();
            ColorValueChanedEventArgs got = null;
            c.ValueChanged += (s, e) => got = e;

            // Bars span y 2 to 48 under a 2-pixel border; y 25 is half way up the red bar.
            Raise(c, "OnMouseDown", Left(10, 25));

            Assert.NotNull(got);
            Assert.Equal(0.5, got.R);
            Assert.Equal(Color.FromArgb(255, 128, 0, 0), got.C);
            Assert.False(got.Mousetriggered);
        }

        [Fact]
        public void CColor_ClickAfterAResizeHitsTheBarAtItsNewSize()
        {
            var c = new CColor { Size = new Size(100, 50) };
            c.UpdateRectangles();
            c.Size = new Size(200, 100);
            using (var bmp = new Bitmap(200, 100))
            using (var g = Graphics.FromImage(bmp))
                Raise(c, "OnPaint", new PaintEventArgs(g, c.ClientRectangle));
            ColorValueChanedEventArgs got = null;
            c.ValueChanged += (s, e) => got = e;

            // The red bar now spans y 2 to 98; y 74 lies below the old 50-pixel bars.
            Raise(c, "OnMouseDown", Left(10, 74));

            Assert.NotNull(got);
            Assert.Equal(0.25, got.R);
        }

        [Fact]
        public void CScrollablePanel_ContentStaysWhereTheBarShowsIt()
        {
            var p = new CScrollablePanel { Height = 100 };
            var content = new Control { Parent = p.TheScroll, Height = 300 };
            p.PerformLayout();
            var bar = (CSideScrollBar)p.Controls[0]; // brought to the front

            // Two pages down, then the content shrinks to 150: the bar can go down 50 only.
            Raise(bar, "OnMouseDown", Left(2, 95));
            Raise(bar, "OnMouseDown", Left(2, 95));
            content.Height = 150;
            p.PerformLayout();
            Assert.Equal(50f, bar.Y0);
            Assert.Equal(-50, p.TheScroll.Top);

            // Hidden and shown again, the bar starts at the top with the content.
            content.Height = 50;
            p.PerformLayout();
            content.Height = 300;
            p.PerformLayout();
            Assert.Equal(0f, bar.Y0);
            Assert.Equal(0, p.TheScroll.Top);
        }

        class Gauge
        {
            double level;
            public double Level { get { return level; } set { if (value > 5) throw new ArgumentOutOfRangeException(); level = value; } }
        }

        [Fact]
        public void CScrollBar_WiredPropertyThatRejectsAValueStillTakesLaterOnes()
        {
            var sb = new CScrollBar { Width = 200, Max = 10 };
            var g = new Gauge();
            sb.WireTo(g, "Level");

            // 6.5 is refused by the setter; the binding must still pass on 2.5 afterwards.
            Raise(sb, "OnMouseDown", Left(130, 5));
            Raise(sb, "OnMouseDown", Left(50, 5));

            Assert.Equal(2.5, g.Level);
        }
    }
}
