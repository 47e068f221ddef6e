/*
 * Checks the print helpers by calling their static methods through reflection and by drawing
 * directives onto white bitmaps. Call picks a method by the runtime types of its arguments, so a
 * float literal such as 30f selects a float parameter. Drawing tests compare the bounding boxes of
 * dark pixels that Ink finds, not exact pixels, so font rendering can differ a little. The printer
 * test drains the fixture's page scripts before printing, so each later TakeScripts holds what one
 * Print call sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using BelmeDex.PrintUtils;
using Xunit;

namespace BelmeDex.Tests
{
    /// <summary>
    /// The rules the print jobs rest on: placeholder filling, trimming, maxLength, wrapping,
    /// alignment, and the refused printer.
    /// </summary>
    public class PrintRuleTests
    {
        /// <summary>
        /// Only the printer test uses this fixture, for the scripts sent to the page.
        /// </summary>
        private readonly AppFixture _app;

        public PrintRuleTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Arguments must be non-null, because each one's GetType builds the parameter list, and
        /// their runtime types must match exactly; Invoke gets a null target since only static
        /// methods are called.
        /// </summary>
        private static object Call(Type type, string method, params object[] args)
        {
            return type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null,
                Array.ConvertAll(args, a => a.GetType()), null).Invoke(null, args);
        }

        /// <summary>
        /// Found by full name; if the name changes, GetType returns null and every Call on it
        /// throws.
        /// </summary>
        private static Type GraphicsUtilType => typeof(PrintUtil).Assembly.GetType("BelmeDex.PrintUtils.GraphicsUtil");

        /// <summary>
        /// The box holding every dark pixel.
        /// </summary>
        private static Rectangle Ink(Bitmap image)
        {
            // The box starts inverted so that the first dark pixel sets all four sides; on an
            // all-white image the result has negative width and height.
            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5)
                    {
                        left = Math.Min(left, x); right = Math.Max(right, x);
                        top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    }
            // Right and bottom hold the last dark pixel, so one is added: a single dark pixel at
            // (5,7) gives a 1x1 box at (5,7).
            return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        private static Rectangle DrawDirectives(string directives, string data)
        {
            using (var image = new Bitmap(400, 400))
            {
                // The Graphics is disposed before Ink reads the bitmap.
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    PrintDirectiveUtil.ExecuteDirective(g, directives, data);
                }
                return Ink(image);
            }
        }

        [Fact]
        public void PlaceholdersAreFilledMissingOnesKeptAndEndsTrimmed()
        {
            const string data = "{\"a\":\"x\",\"b\":2}";
            // The second argument lists the characters trimmed from the ends only: the inner '-'
            // stays, and the number 2 becomes the text "2".
            Assert.Equal("x-2", Call(typeof(PrintDirectiveUtil), "GetParameterText", "${a}-${b}", ",", data));
            // A key absent from the data is left in place as written.
            Assert.Equal("x${missing}", Call(typeof(PrintDirectiveUtil), "GetParameterText", "${a}${missing}", "", data));
            // Every character in the trim set is stripped from both ends: "-,x," becomes "x".
            Assert.Equal("x", Call(typeof(PrintDirectiveUtil), "GetParameterText", "-,${a},", ",-", data));
            // Trimming still happens with empty data and no placeholders.
            Assert.Equal("y", Call(typeof(PrintDirectiveUtil), "GetParameterText", ",y,", ",", ""));
        }

        [Fact]
        public void MaxLengthKeepsTheFirstCharacters()
        {
            // The JSON is left open so that each case appends its own maxLength value and the
            // closing brackets.
            const string directive = "[{\"type\":\"text\",\"x\":0,\"y\":0,\"width\":100,\"height\":10,\"field\":\"${t}\",\"fontSize\":12,\"maxLength\":";
            const string data = "{\"t\":\"一二三四五六七八\"}";

            // A maxLength of 0 draws all eight characters.
            Rectangle whole = DrawDirectives(directive + "0}]", data);
            Rectangle cut = DrawDirectives(directive + "2}]", data);

            // Two of eight characters should take about a quarter of the width: if the whole text
            // is 80 px wide, the cut text must be 16 to 24 px wide.
            Assert.InRange(cut.Width * 4, whole.Width * 0.8, whole.Width * 1.2);
        }

        [Fact]
        public void WrapSplitsAtTheAreaWidthAndStopsAtTheAreaHeight()
        {
            using (var image = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(image))
            using (var font = new Font("微软雅黑", 10))
            {
                // Millimeters make 30f a width of 30 mm and put MeasureString results in the same
                // unit.
                g.PageUnit = GraphicsUnit.Millimeter;
                // Twenty characters, a blank line from the doubled CRLF, then a final
                // two-character paragraph.
                string text = "一二三四五六七八九十一二三四五六七八九十\r\n\r\n末行";

                var lines = (List<string>)Call(GraphicsUtilType, "SplitTextToLines", g, 30f, text, font);

                Assert.True(lines.Count > 3);
                // No line keeps a line break, and the last paragraph starts a line of its own.
                Assert.Equal("一二三四五六七八九十一二三四五六七八九十末行", string.Concat(lines));
                Assert.Equal("末行", lines[lines.Count - 1]);
                Assert.All(lines, line => Assert.True(g.MeasureString(line, font).Width < 30));
                // A width of 0 returns the text unsplit as one line.
                Assert.Equal(new List<string> { "一二三" }, Call(GraphicsUtilType, "SplitTextToLines", g, 0f, "一二三", font));
                float rowHeight = g.MeasureString("国", font).Height;
                // Room for 2.5 rows counts as 2; a partial row is not counted.
                Assert.Equal(2, Call(GraphicsUtilType, "GetPrintableRowCount", g, "国", font, rowHeight * 2.5f));
                // A height of 0 yields 999 rows.
                Assert.Equal(999, Call(GraphicsUtilType, "GetPrintableRowCount", g, "国", font, 0f));
            }
        }

        [Fact]
        public void ImageFieldTakesADataUri()
        {
            string uri;
            using (var red = new Bitmap(4, 4))
            {
                using (Graphics g = Graphics.FromImage(red))
                {
                    g.Clear(Color.Red);
                }
                uri = TypeUtil.ImageToBase64(red);
            }

            using (var image = new Bitmap(400, 400))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    PrintDirectiveUtil.ExecuteDirective(g, "[{\"type\":\"image\",\"x\":0,\"y\":0,\"width\":20,\"height\":20,\"field\":\"${img}\"}]", "{\"img\":\"" + uri + "\"}");
                }

                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(30, 30).ToArgb());
            }
        }

        [Fact]
        public void TextIsAlignedInItsArea()
        {
            Rectangle Draw(ContentAlignment align)
            {
                using (var image = new Bitmap(300, 200))
                {
                    using (Graphics g = Graphics.FromImage(image))
                    using (var font = new Font("微软雅黑", 12))
                    {
                        g.Clear(Color.White);
                        Call(GraphicsUtilType, "DrawText", g, 0f, 0f, 300f, 200f, "国国", font, align, Brushes.Black);
                    }
                    return Ink(image);
                }
            }

            Rectangle topLeft = Draw(ContentAlignment.TopLeft);
            Rectangle center = Draw(ContentAlignment.MiddleCenter);
            Rectangle bottomRight = Draw(ContentAlignment.BottomRight);

            Assert.True(topLeft.Left < 10 && topLeft.Top < 15);
            // The sum of the left and right edges is twice the box's midpoint, so ±10 allows it to
            // sit 5 px off the area's center at 150.
            Assert.InRange(center.Left + center.Right, 300 - 10, 300 + 10);
            Assert.InRange(center.Top + center.Bottom, 200 - 20, 200 + 20);
            Assert.True(bottomRight.Right > 290 && bottomRight.Bottom > 185);
        }

        [Fact]
        public void PrintRefusesAMissingOrBlankPrinterAndTellsThePage()
        {
            // Drops any scripts left by earlier work.
            _app.TakeScripts();

            Assert.False(PrintUtil.Print("No-Such-Printer", "[]", "{}", "136"));
            Assert.Contains("您设置的默认打印机不存在", _app.TakeScripts());
            // A blank name is reported with a message different from the one for a missing
            // printer.
            Assert.False(PrintUtil.Print("", "[]", "{}", "136"));
            Assert.Contains("未设置默认打印机", _app.TakeScripts());
        }
    }
}
