/*
 * Graphics extension methods that draw print-layout elements with GDI+: ruled lines, circles with
 * a centred caption, aligned, vertical, wrapped or white-on-black text, images and barcode images
 * from Code128Rendering. The public draw methods turn an area plus an alignment into a top-left
 * point through the private measuring helpers, which all call MeasureString on the same Graphics,
 * so positions follow that surface's font metrics and units. Wrapped text goes through
 * SplitTextToLines, which cuts each CRLF-separated paragraph by measured width, and
 * GetPrintableRowCount, which caps the rows to the area height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;
using GenCode128;
using BelmeDex.Common;

namespace BelmeDex.PrintUtils
{
    internal static class GraphicsUtil
    {
        /// <summary>
        /// Black pen of width 0.2 held for the class's lifetime and returned by CreatePen for a
        /// matching width instead of a new pen.
        /// </summary>
        private static Pen _pen = new Pen(System.Drawing.Color.Black, 0.2f);

        /// <summary>
        /// 创建一只笔
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        private static Pen CreatePen(float width)
        {
            if (width == 0.2) return _pen;
            return new Pen(Color.Black, width);
        }

        /// <summary>
        /// 画直线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="lineLength"></param>
        /// <param name="lineWidth"></param>
        /// <param name="dashStyle"></param>
        /// <param name="dashPattern">虚线格式</param>
        /// <param name="spans">多行的时候 行间距</param>
        public static void DrawStraightLines(this System.Drawing.Graphics g, float x, float y, float lineLength, float lineWidth = 0.2f,
            System.Drawing.Drawing2D.DashStyle dashStyle = System.Drawing.Drawing2D.DashStyle.Solid, float[] dashPattern = null, params float[] spans)
        {
            Pen pen = CreatePen(lineWidth);
            pen.DashStyle = dashStyle;
            // A non-solid style with no pattern gets an even 5-on, 5-off dash.
            if (dashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
            {
                pen.DashPattern = dashPattern == null ? new[] { 5f, 5f } : dashPattern;
            }
            g.DrawLine(pen, x, y, x + lineLength, y);
            if (spans == null || spans.Length < 1) return;
            // Spans are cumulative gaps, not absolute positions: y=10 with spans {5, 5} draws rows
            // at 10, 15 and 20, each of the same length.
            float yTemp = y;
            foreach (float span in spans)
            {
                yTemp += span;
                g.DrawLine(pen, x, yTemp, x + lineLength, yTemp);
            }
        }

        /// <summary>
        /// 画垂直线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="lineLength"></param>
        /// <param name="lineWidth"></param>
        /// <param name="dashStyle"></param>
        /// <param name="dashPattern"></param>
        /// <param name="columnWidths"></param>
        public static void DrawVerticalLines(this System.Drawing.Graphics g, float x, float y, float lineLength, float lineWidth = 0.2f,
            System.Drawing.Drawing2D.DashStyle dashStyle = System.Drawing.Drawing2D.DashStyle.Solid, float[] dashPattern = null, params float[] columnWidths)
        {
            Pen pen = CreatePen(lineWidth);
            pen.DashStyle = dashStyle;
            if (dashStyle != System.Drawing.Drawing2D.DashStyle.Solid)
            {
                pen.DashPattern = dashPattern == null ? new[] { 5f, 5f } : dashPattern;
            }
            g.DrawLine(pen, x, y, x, y + lineLength);
            if (columnWidths == null || columnWidths.Length < 1) return;

            // Column widths add up from x: x=0 with widths {20, 30} draws lines at 0, 20 and 50,
            // all from y to y + lineLength.
            float xTemp = x;
            foreach (float width in columnWidths)
            {
                xTemp += width;
                g.DrawLine(pen, xTemp, y, xTemp, y + lineLength);
            }
        }

        /// <summary>
        /// 绘制圆形，并在圆形阴影内写文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="diameter"></param>
        /// <param name="font"></param>
        /// <param name="text"></param>
        /// <param name="lineWidth"></param>
        public static void DrawCircle(this System.Drawing.Graphics g, float x, float y, float diameter, System.Drawing.Font font, string text, float lineWidth = 0.5f)
        {
            Pen pen = CreatePen(lineWidth);
            g.DrawEllipse(pen, x, y, diameter, diameter);
            if (string.IsNullOrWhiteSpace(text)) return;

            // Centres the text's measured box in the circle's bounding square: diameter 20 with
            // text 8 wide and 6 high draws at x+6, y+7. Text larger than the circle gets negative
            // offsets and spills out evenly on both sides.
            SizeF sizeF = g.MeasureString(text, font);
            DrawText(g, x + (diameter - sizeF.Width) / 2, y + (diameter - sizeF.Height) / 2, text, font);
        }

        /// <summary>
        /// 绘制一串文本在 指定的位置
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        public static void DrawText(this System.Drawing.Graphics g, float x, float y, string text, System.Drawing.Font font)
        {
            g.DrawString(text, font, System.Drawing.Brushes.Black, x, y);
        }

        /// <summary>
        ///  绘制文本 根据指定的矩形 确定文本位置
        /// </summary>
        public static void DrawText(this System.Drawing.Graphics g, float x, float y, float areaWidth, float areaHeight, string text, System.Drawing.Font font, ContentAlignment align, Brush brush = null)
        {
            // Horizontal centring adds an offset to x, while right and bottom alignment replace x
            // or y with an absolute value. TopLeft and any value not listed leave x and y
            // unchanged.
            switch (align)
            {
                case ContentAlignment.TopCenter:
                    x += GetHorizontalCenterPoint(g, text, areaWidth, font);
                    break;
                case ContentAlignment.TopRight:
                    x = GetAlignRightPointX(g, x, areaWidth, text, font);
                    break;
                case ContentAlignment.MiddleLeft:
                    // Vertical centring measures a fixed one-character sample instead of the text,
                    // so the offset depends only on the font and area height, not on the string's
                    // content.
                    y += GetVerticalCenterPoint(g, "国", areaHeight, font);
                    break;
                case ContentAlignment.MiddleCenter:
                    x += GetHorizontalCenterPoint(g, text, areaWidth, font);
                    y += GetVerticalCenterPoint(g, "国", areaHeight, font);
                    break;
                case ContentAlignment.MiddleRight:
                    x = GetAlignRightPointX(g, x, areaWidth, text, font);
                    y += GetVerticalCenterPoint(g, "国", areaHeight, font);
                    break;
                case ContentAlignment.BottomLeft:
                    y = GetAlignBottomPointY(g, y, areaHeight, text, font);
                    break;
                case ContentAlignment.BottomCenter:
                    x += GetHorizontalCenterPoint(g, text, areaWidth, font);
                    y = GetAlignBottomPointY(g, y, areaHeight, text, font);
                    break;
                case ContentAlignment.BottomRight:
                    x = GetAlignRightPointX(g, x, areaWidth, text, font);
                    y = GetAlignBottomPointY(g, y, areaHeight, text, font);
                    break;
            }
            // Callers that pass no brush draw in black; DrawTextInWhiteBrush passes white.
            if (brush == null)
            {
                brush = System.Drawing.Brushes.Black;
            }
            g.DrawString(text, font, brush, x, y);
        }

        /// <summary>
        /// 绘制（文本一个字一行）垂直
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="areaWidth"></param>
        /// <param name="areaHeight"></param>
        /// <param name="textHeight"></param>
        public static void DrawTextInVertical(this System.Drawing.Graphics g, float x, float y, string text, System.Drawing.Font font, float areaWidth = 0, float areaHeight = 0, float textHeight = 0)
        {
            // Horizontal centring uses the width of the one-character sample, since only one
            // character sits on each row.
            if (areaWidth > 0)
            {
                x += GetHorizontalCenterPoint(g, "国", areaWidth, font);
            }
            if (areaHeight > 0)
            {
                // Vertical centring uses the whole text, one row per character, with textHeight as
                // the row pitch when given.
                y += GetVerticalCenterPoint(g, text, areaHeight, font, textHeight);
            }
            foreach (char t in text)
            {
                g.DrawString(t.ToString(), font, Brushes.Black, x, y);
                // Each character's row advances by textHeight when set, otherwise by its own
                // measured height, so mixed glyphs can give uneven spacing.
                y += textHeight > 0 ? textHeight : g.MeasureString(t.ToString(), font).Height;
            }
        }

        /// <summary>
        /// 在区域里 绘制白色的文本（用背景是黑色填充）
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="areaWidth"></param>
        /// <param name="areaHeight"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        public static void DrawTextInWhiteBrush(this System.Drawing.Graphics g, float x, float y, string text, float areaWidth, float areaHeight, System.Drawing.Font font)
        {
            // The black fill covers the whole area first, so the white text drawn over it shows as
            // reversed out.
            g.FillRectangle(System.Drawing.Brushes.Black, x, y, areaWidth, areaHeight);
            DrawText(g, x, y, areaWidth, areaHeight, text, font, ContentAlignment.MiddleCenter, Brushes.White);
        }

        /// <summary>
        /// 在区域里 绘制文本 且区域宽度满了 进行换行
        /// </summary>
        public static void DrawTextInWrap(this System.Drawing.Graphics g, float x, float y, float areaWidth, float areaHeight, string text, System.Drawing.Font font, float textHeight = 0)
        {
            // Lines come from explicit CRLF breaks and from cutting at the area width; a null or
            // empty text gives no lines and nothing is drawn.
            List<string> lines = SplitTextToLines(g, areaWidth, text, font);
            if (!lines.HasItem()) return;
            // The row limit comes from the measured height of the first line, not from textHeight,
            // so a textHeight larger than the font height can push rows past the area.
            int printableRowCount = GetPrintableRowCount(g, lines[0], font, areaHeight);
            for (int i = 0; i < lines.Count; i++)
            {
                if (i >= printableRowCount) return;//超过区域高度 剩余内容不打印
                float rowHeight;
                if (textHeight <= 0)
                {
                    // Each line's y is i times its own row height, measured height less 0.8 unless
                    // textHeight is set.
                    rowHeight = g.MeasureString(lines[i], font).Height - 0.8f;
                }
                else
                {
                    rowHeight = textHeight;
                }
                g.DrawString(lines[i], font, System.Drawing.Brushes.Black, x, y + rowHeight * i);
            }
        }

        public static void DrawImage(this System.Drawing.Graphics g, float x, float y, float width, float height, Image img)
        {
            // A zero or negative width or height draws the image at its own size; otherwise it is
            // scaled to fill the rectangle.
            if (width <= 0 || height <= 0)
            {
                g.DrawImage(img, x, y);
            }
            else
            {
                g.DrawImage(img, new RectangleF(x, y, width, height));
            }

        }

        /// <summary>
        /// 绘制一维码图片
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="codeBarWidth"></param>
        /// <param name="codeBarHeight"></param>
        /// <param name="code"></param>
        /// <param name="font"></param>
        /// <param name="codeText"></param>
        public static void DrawBarcode(this System.Drawing.Graphics g, float x, float y, float codeBarWidth, float codeBarHeight, string code, System.Drawing.Font font, string codeText = "")
        {
            // A null or blank code draws nothing, not even the caption.
            if (String.IsNullOrWhiteSpace(code)) return;
            // A one-character code gets no bars, only the caption below.
            if (code.Length > 1)
            {
                // The barcode image is disposed as soon as it has been stretched into the given
                // box.
                using (System.Drawing.Image img = Code128Rendering.MakeBarcodeImage(code, 1, true))
                {
                    g.DrawImage(img, x, y, codeBarWidth, codeBarHeight);
                }
            }
            // Passing null suppresses the caption; an empty or blank caption falls back to the
            // code itself.
            if (codeText == null) return;

            if (string.IsNullOrWhiteSpace(codeText)) codeText = code;
            //计算纯数字款号 字符宽度
            DrawText(g, x + GetHorizontalCenterPoint(g, codeText, codeBarWidth, font), y + codeBarHeight, codeText, font);
        }

        /// <summary>
        /// 设置graphics
        /// </summary>
        /// <param name="img"></param>
        public static Graphics GetGraphics(Image img)
        {
            // The caller owns the returned Graphics and must dispose it; the settings favour
            // smooth, anti-aliased output over speed.
            Graphics g = Graphics.FromImage(img);
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.Default;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            return g;
        }

        #region 计算文本居中位置

        /// <summary>
        /// 根据文本长度在指定区域内居中绘制（因为绘制文本的起始位置是左上点）
        /// 确定在区域内 垂直的居中点
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="areaHeight"></param>
        /// <param name="font"></param>
        /// <param name="textHeight"></param>
        /// <returns></returns>
        private static float GetVerticalCenterPoint(this System.Drawing.Graphics g, string text, float areaHeight, System.Drawing.Font font, float textHeight = 0)
        {
            // Returns an offset to add to y, not an absolute position.
            if (areaHeight <= 0) return 0;
            float defTextHeight = g.MeasureString(text, font).Height;
            float addedHeight = 0;
            // With several characters and a textHeight taller than the font, the last character
            // only needs its own measured height: measured 10, textHeight 12 and 3 characters give
            // 12*3 - 2 = 34. Otherwise each character counts at its measured height, or at a
            // smaller textHeight.
            if (text.Length > 1 && textHeight > 0)
            {
                addedHeight = textHeight > defTextHeight ? textHeight - defTextHeight : 0;
            }
            else
            {
                textHeight = defTextHeight;
            }
            float textTotalHeight = textHeight * text.Length - addedHeight;
            // Text taller than the area starts at the top and runs past the bottom.
            if (areaHeight < textTotalHeight)
            {
                return 0;//text可用区域高度已经小于text单个字符高度 返回居中点为0 开始绘制
            }
            // Area 50 with a total of 34 gives an offset of 8.
            return (areaHeight - textTotalHeight) / 2;
        }

        /// <summary>
        /// 根据文本长度在指定区域内居中绘制（因为绘制文本的起始位置是左上点）
        /// 确定在区域内 水平的居中点
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="areaWidth"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private static float GetHorizontalCenterPoint(this System.Drawing.Graphics g, string text, float areaWidth, System.Drawing.Font font)
        {
            // Returns an offset to add to x: area 100 with text 40 wide gives 30. Empty text, no
            // area or text wider than the area gives 0, i.e. left-aligned.
            if (string.IsNullOrEmpty(text) || areaWidth <= 0) return 0;
            SizeF sizeF = g.MeasureString(text, font);
            if (areaWidth < sizeF.Width)
            {
                return 0;//text可用区域宽度已经小于text宽度
            }
            return (areaWidth - sizeF.Width) / 2;
        }

        /// <summary>
        /// 设置文本靠右 X值
        /// </summary>
        /// <param name="g"></param>
        /// <param name="x"></param>
        /// <param name="areaWidth"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private static float GetAlignRightPointX(this System.Drawing.Graphics g, float x, float areaWidth, string text, System.Drawing.Font font)
        {
            // Returns an absolute x, not an offset: x=10, area 100 and text 30 wide give 80. Text
            // as wide as the area or wider keeps x, so it falls back to left alignment.
            float calcTextWidth = g.MeasureString(text, font).Width;
            if (calcTextWidth < areaWidth)
            {
                x = x + areaWidth - calcTextWidth;
            }
            return x;
        }

        /// <summary>
        /// 设置文本靠底部左下角 Y值
        /// </summary>
        /// <param name="g"></param>
        /// <param name="y"></param>
        /// <param name="areaHeight"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private static float GetAlignBottomPointY(this System.Drawing.Graphics g, float y, float areaHeight, string text, System.Drawing.Font font)
        {
            // Returns an absolute y: y=5, area 40 and text 12 high give 33. Text as high as the
            // area or higher keeps y, i.e. top-aligned.
            float calcTextHeight = g.MeasureString(text, font).Height;
            if (calcTextHeight < areaHeight)
            {
                y = y + areaHeight - calcTextHeight;
            }
            return y;
        }

        #endregion

        #region 计算文本 画几行 每行的文本长度是多少

        /// <summary>
        /// 根据文本框区域 计算出文本分几行打印，每行打印的文本 根据换行符拆分
        /// </summary>
        /// <param name="g"></param>
        /// <param name="areaWidth"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        private static List<string> SplitTextToLines(System.Drawing.Graphics g, float areaWidth, string text, System.Drawing.Font font)
        {
            // The result is never null, so callers can test it for items directly.
            List<string> lines = new List<string>();
            if (string.IsNullOrEmpty(text)) return lines;

            // Only CRLF splits paragraphs; a lone LF stays inside its segment. Segments that are
            // blank are dropped, so blank lines vanish from the output.
            string[] splitTexts = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            foreach (string splitText in splitTexts.Where(s => !String.IsNullOrWhiteSpace(s)))
            {
                string calctext = splitText;
                int printableRowCharCount = 0;
                // Greedy cut: each pass takes as many leading characters as fit, then continues
                // with the remainder. The loop ends when nothing fits or only whitespace is left,
                // so trailing spaces after the last cut are dropped.
                do
                {
                    // A count of 0 happens when even the first character is wider than the area;
                    // an empty line is added and the rest of that segment is not printed.
                    printableRowCharCount = GetPrintableRowCharCount(g, calctext, font, areaWidth);
                    lines.Add(calctext.Substring(0, printableRowCharCount));

                    calctext = calctext.Substring(printableRowCharCount, calctext.Length - printableRowCharCount);
                } while (printableRowCharCount > 0 && !String.IsNullOrWhiteSpace(calctext));
            }

            return lines;
        }

        /// <summary>
        /// 计算每行能够打印的文本长度
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="areaWidth"></param>
        /// <returns></returns>
        private static int GetPrintableRowCharCount(System.Drawing.Graphics g, string text, System.Drawing.Font font, float areaWidth)
        {
            // With no width there is no limit, so the whole line fits.
            if (areaWidth <= 0) return text.Length;

            // Blank text yields -1, distinct from 0, which means not even one character fits.
            if (String.IsNullOrWhiteSpace(text))
            {
                return -1;
            }

            int count = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // Measures the prefix up to and including character i, so count becomes i+1 only
                // while text[0..i] fits.
                string calcText = text.Substring(0, i + 1);
                float width = g.MeasureString(calcText, font).Width;
                // The comparison is strict, so a prefix whose width equals the area exactly does
                // not fit. Text 'ABCD' whose prefixes measure 9, 18, 27 and 36 in an area of 30
                // returns 3.
                if (width < areaWidth) count++;
                else break;//当文本长度大于区域时则退出计算
            }
            return count;
        }

        /// <summary>
        /// 根据区域高度 计算能够打印多少行
        /// </summary>
        /// <param name="g"></param>
        /// <param name="text"></param>
        /// <param name="font"></param>
        /// <param name="areaHeight"></param>
        /// <returns></returns>
        private static int GetPrintableRowCount(System.Drawing.Graphics g, string text, System.Drawing.Font font, float areaHeight)
        {
            // With no area height the row count is effectively unlimited.
            if (areaHeight <= 0) return 999;

            // Blank text is measured as the one-character sample so the row height still reflects
            // the font.
            if (String.IsNullOrWhiteSpace(text))
            {
                text = "国";
            }
            float textHeight = g.MeasureString(text, font).Height;
            // Rounds down, so a partial row is not printed: area 30 with rows 12 high gives 2.
            double countDouble = Math.Floor(areaHeight / textHeight);

            return Convert.ToInt32(countDouble);
        }

        #endregion
    }
}
