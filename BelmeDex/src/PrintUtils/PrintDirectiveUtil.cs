/*
 * Draws a print template onto a Graphics surface. A JSON array of directives is deserialized, and
 * each directive is sent by its type to a drawer for text, lines, barcodes, images or circles.
 * Most drawers first resolve ${name} placeholders in the directive's field against a flat JSON
 * data object through GetParameterText, then optionally trim the result. They then build a Font
 * from the directive's font settings. The page unit is switched to millimetres before anything is
 * drawn. A failure in one directive is logged and skipped, while a failure to read the directive
 * list is logged and rethrown.
 */
using BelmeDex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace BelmeDex.PrintUtils
{
    public class PrintDirectiveUtil
    {
        /// <summary>
        /// 执行模板指令
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directiveJson"></param>
        /// <param name="dataJson"></param>
        public static void ExecuteDirective(Graphics g, string directiveJson, string dataJson)
        {
            // From here on, every coordinate, size and line width in the directives is read as
            // millimetres, and the change stays on the caller's Graphics after this method
            // returns.
            g.PageUnit = GraphicsUnit.Millimeter;
            try
            {
                // Malformed JSON throws here, and a JSON null gives a null list that makes the
                // ForEach call throw, so in both cases nothing is drawn and the exception reaches
                // the catch below.
                List<DirectiveModel> directiveList = JsonConvert.DeserializeObject<List<DirectiveModel>>(directiveJson);
                // Directives are drawn in list order, so a later directive paints over an earlier
                // one where they overlap.
                directiveList.ForEach(directive => { ExecuteDirective(g, directive, dataJson); });
            }
            catch (Exception e)
            {
                LogHelper.LogInstance.Write(e, LogMessageType.Error, "ExecuteDirective");
                throw;
            }
        }

        /// <summary>
        /// 执行模板指令
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        /// <param name="dataJson"></param>
        private static void ExecuteDirective(Graphics g, DirectiveModel directive, string dataJson)
        {
            // Any exception from one directive is logged as a warning and swallowed, including the
            // one raised for an unknown type, so the rest of the list is still drawn.
            try
            {
                switch (directive.type)
                {
                    case TypeEnum.text:
                        DrawText(g, directive, dataJson);
                        break;
                    case TypeEnum.line:
                        DrawLine(g, directive);
                        break;
                    case TypeEnum.barcode:
                        DrawBarcode(g, directive, dataJson);
                        break;
                    case TypeEnum.image:
                        DrawImage(g, directive, dataJson);
                        break;
                    case TypeEnum.circle:
                        DrawCircle(g, directive, dataJson);
                        break;
                    default:
                        // Thrown only to reach the catch below, which logs it and moves on to the
                        // next directive.
                        throw new ArgumentOutOfRangeException("指令不存在");
                }
            }
            catch (Exception e)
            {
                LogHelper.LogInstance.Write(e, LogMessageType.Warning, "ExecuteDirective");
            }
        }

        /// <summary>
        ///  打印文字
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        /// <param name="dataJson"></param>
        private static void DrawText(Graphics g, DirectiveModel directive, string dataJson)
        {
            string value = GetParameterText(directive.field, directive.trimChars, dataJson);
            // A maxLength of zero or less means no limit. For example, maxLength 5 turns
            // "ABCDEFGH" into "ABCDE", with the count taken in UTF-16 chars.
            if (directive.maxLength > 0 && value.Length > directive.maxLength)
            {
                value = value.Substring(0, directive.maxLength);
            }
            using (Font font = CreateFont(directive))
            {
                // wrap is checked before vertical, so a directive with both flags set is wrapped
                // and not drawn vertically, and align is used only in the plain single-line case.
                if (directive.wrap)
                {
                    GraphicsUtil.DrawTextInWrap(g, directive.x, directive.y, directive.width, directive.height, value, font, directive.textHeight);
                }
                else if (directive.vertical)
                {
                    GraphicsUtil.DrawTextInVertical(g, directive.x, directive.y, value, font, directive.width, directive.height, directive.textHeight);
                }
                else
                    GraphicsUtil.DrawText(g, directive.x, directive.y, directive.width, directive.height, value, font, directive.align, null);
            }
        }

        /// <summary>
        /// 打印图片
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        /// <param name="dataJson"></param>
        private static void DrawImage(Graphics g, DirectiveModel directive, string dataJson)
        {
            string value = GetParameterText(directive.field, directive.trimChars, dataJson);

            // Anchored at both ends, so the whole value must be an http or https address made of
            // letters, digits, '_', '-', dots, an optional port and a restricted path; anything
            // else falls through to the later checks.
            string urlPattern = @"^https?:\/\/(([a-zA-Z0-9_-])+(\.)?)*(:\d+)?(\/((\.)?(\?)?=?&?[a-zA-Z0-9_-](\?)?)*)*$";
            // Matches a data URI: an optional media type with one parameter, an optional
            // ";base64", then the payload after the comma; it is applied case-insensitively below.
            string base64ImagePattern = @"^\s*data:([a-z]+\/[a-z0-9-+.]+(;[a-z-]+=[a-z0-9-]+)?)?(;base64)?,([a-z0-9!$&',()*+;=\-._~:@\/?%\s]*?)\s*$";

            // Declared outside the try so that the finally block can dispose it whichever branch
            // loaded it.
            Image image = null;
            try
            {
                // The order of checks matters: URL first, then data URI, then the built-in
                // resource name, then a file under the program directory, and finally plain text.
                if (Regex.IsMatch(value, urlPattern))
                {
                    // The download is synchronous, so drawing waits for the response, and network
                    // or HTTP errors throw into the catch below.
                    using (WebResponse response = WebRequest.Create(value).GetResponse())
                    {
                        Stream stream = response.GetResponseStream();
                        if (stream != null)
                        {
                            // The image reads from its stream as long as it lives, so the body is
                            // copied into memory, which stays readable once the response is closed.
                            MemoryStream body = new MemoryStream();
                            stream.CopyTo(body);
                            image = Image.FromStream(body);
                        }
                        else
                        {
                            // The finally block still runs on this early return; image is still
                            // null, so nothing is disposed or drawn.
                            return;
                        }
                    }
                }
                else if (Regex.IsMatch(value, base64ImagePattern, RegexOptions.IgnoreCase))
                {
                    // Only the base64 text after the comma is decoded.
                    image = CommonUtil.Base64ToImage(value.Substring(value.IndexOf(',') + 1));
                }
                else if (value == "icon-receive")
                {
                    image = Properties.Resources.icon_receive;
                }
                else if (IsFileInStartupPath(value))
                {
                    // IsFileInStartupPath has already confirmed that the resolved path exists and
                    // stays under the program directory.
                    image = Image.FromFile(Path.Combine(Application.StartupPath, value));
                }
                else if (!String.IsNullOrWhiteSpace(value))
                {
                    using (Font font = CreateFont(directive))
                    {
                        GraphicsUtil.DrawTextInWhiteBrush(g, directive.x, directive.y, value, directive.width, directive.height, font);
                    }
                }

                if (image != null)
                {
                    GraphicsUtil.DrawImage(g, directive.x, directive.y, directive.width, directive.height, image);
                }
            }
            catch (Exception e)
            {
                // Logged as a warning and not rethrown, so the caller's dispatcher goes on with
                // the next directive.
                LogHelper.LogInstance.Write(e, LogMessageType.Warning, "DrawImage");
            }
            finally
            {
                // Releases the image, and the file it was loaded from.
                image?.Dispose();
            }
        }

        /// <summary>
        /// 打印直线
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        private static void DrawLine(Graphics g, DirectiveModel directive)
        {
            // Falls back to 0.2 mm when lineWidth is zero or negative, so 0 becomes 0.2 and 0.5
            // stays 0.5; lines take no data, so no placeholders are resolved.
            float lineWidth = directive.lineWidth > 0 ? directive.lineWidth : 0.2f;
            if (directive.vertical)
            {
                GraphicsUtil.DrawVerticalLines(g, directive.x, directive.y, directive.lineLength, lineWidth, directive.dashStyle, directive.dashPattern, directive.lineSpan);
            }
            else
            {
                GraphicsUtil.DrawStraightLines(g, directive.x, directive.y, directive.lineLength, lineWidth, directive.dashStyle, directive.dashPattern, directive.lineSpan);
            }
        }

        /// <summary>
        /// 画圆
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        /// <param name="dataJson"></param>
        private static void DrawCircle(Graphics g, DirectiveModel directive, string dataJson)
        {
            string value = GetParameterText(directive.field, directive.trimChars, dataJson);
            using (Font font = CreateFont(directive))
            {
                // Circles fall back to 0.5 mm, which is thicker than the 0.2 mm default for lines.
                float lineWidth = directive.lineWidth > 0 ? directive.lineWidth : 0.5f;
                GraphicsUtil.DrawCircle(g, directive.x, directive.y, directive.diameter, font, value, lineWidth);
            }
        }

        /// <summary>
        /// 打印条码
        /// </summary>
        /// <param name="g"></param>
        /// <param name="directive"></param>
        /// <param name="dataJson"></param>
        private static void DrawBarcode(Graphics g, DirectiveModel directive, string dataJson)
        {
            string code = GetParameterText(directive.field, directive.trimChars, dataJson);
            // The caption stays null when the directive has no barcodeField, and
            // GraphicsUtil.DrawBarcode receives it as null.
            string barcodeCaption = null;
            if (directive.barcodeField != null)
            {
                // The caption is trimmed with the same trimChars as the barcode value.
                barcodeCaption = GetParameterText(directive.barcodeField, directive.trimChars, dataJson);
            }
            using (Font font = CreateFont(directive))
            {
                GraphicsUtil.DrawBarcode(g, directive.x,directive.y,directive.width,directive.height, code, font, barcodeCaption);
            }
        }

        #region 公共方法
        /// <summary>
        /// 将dataJson中的${参数}替换成真实值
        /// </summary>
        /// <param name="field"></param>
        /// <param name="trimChars"></param>
        /// <param name="dataJson"></param>
        /// <returns></returns>
        private static string GetParameterText(string field, string trimChars, string dataJson)
        {
            // value starts as the raw field, so unknown placeholders and any failure leave the
            // template text in place. For example, with data {"no":"A12"}, "No. ${no}" becomes
            // "No. A12", while "${x}" stays unchanged; a null field comes back as null.
            string value = field;
            try
            {
                // With blank data, no substitution happens and only trimming applies.
                if (!String.IsNullOrWhiteSpace(dataJson))
                {
                    // The data is parsed again for every directive. It must be a JSON object; an
                    // array throws, and the catch then returns the untrimmed field.
                    JObject data = JsonConvert.DeserializeObject<JObject>(dataJson);

                    // The lazy .*? makes "${a}${b}" yield two matches, a and b, and not a single
                    // match spanning both.
                    Regex regex = new Regex(@"\$\{(.*?)\}");
                    MatchCollection matches = regex.Matches(field);
                    foreach (Match item in matches)
                    {
                        //参数名称
                        JToken parameterValue = data[item.Groups[1].Value];
                        if (parameterValue != null)
                        {
                            //替换
                            value = value.Replace(item.Groups[0].Value, TypeUtil.As<string>(parameterValue));
                        }
                    }
                }

                if (trimChars != null)
                {
                    // Removes any of the listed characters from both ends after substitution. For
                    // example, trimChars ",;" turns ",A;B," into "A;B", and it can also strip them
                    // from the edges of substituted data.
                    value = value.Trim(trimChars.ToCharArray());
                }

                return value;
            }
            catch (Exception e)
            {
                LogHelper.LogInstance.Write(e, LogMessageType.Error, "GetParameterText");
                // Returns whatever value had been built when the error occurred, which may be
                // partly substituted and untrimmed.
                return value;
            }
        }

        /// <summary>
        /// 判断文件是否存在且位于程序目录内
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool IsFileInStartupPath(string value)
        {
            try
            {
                string basePath = Path.GetFullPath(Application.StartupPath);
                // The trailing separator makes a sibling folder such as "C:\App2" fail the prefix
                // test against "C:\App\".
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                // GetFullPath collapses "..", so "..\x.png" resolves outside the base and fails
                // the check; a rooted value replaces the base in Combine and passes only if it
                // points inside the base.
                string fullPath = Path.GetFullPath(Path.Combine(basePath, value));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && File.Exists(fullPath);
            }
            catch (Exception)
            {
                // Invalid path characters or similar errors give false, so DrawImage treats the
                // value as text.
                return false;
            }
        }

        /// <summary>
        /// 根据directive创建字体
        /// </summary>
        /// <param name="directive"></param>
        /// <returns></returns>
        private static Font CreateFont(DirectiveModel directive)
        {
            // The Font constructor throws for a size of zero or less, and the dispatcher then logs
            // and skips the directive.
            return new Font(directive.fontFamily, directive.fontSize, directive.fontStyle);
        }
        #endregion
    }
}
