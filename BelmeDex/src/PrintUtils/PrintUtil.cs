/*
 * Turns a template's directive JSON and data JSON into a preview image or a printed page. Preview
 * draws onto a background bitmap chosen by template type. Print first checks the printer name
 * against the installed printers, then sets zero margins and a paper size for the template type,
 * and draws the same directives inside the PrintPage handler. A failure in Print is shown to the
 * user through FrmMainWeb, logged, and returned as false.
 */
using BelmeDex.Common;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace BelmeDex.PrintUtils
{
    public class PrintUtil
    {
        /// <summary>
        /// 打印预览
        /// </summary>
        /// <param name="directives">模板指令</param>
        /// <param name="dataJson">模板数据</param>
        /// <param name="templateType">模板类型</param>
        /// <returns></returns>
        public static Image PrintPreview(string directives, string dataJson, string templateType = "210")
        {
            // Only "136" uses the 136 background; any other type, including "A4" and "CaiNiao", is
            // previewed on the 210 background.
            Image previewBitmap = null;
            switch (templateType)
            {
                case "210":
                    previewBitmap = Properties.Resources.wayBill210;
                    break;
                case "136":
                    previewBitmap = Properties.Resources.wayBill136;
                    break;
                default:
                    previewBitmap = Properties.Resources.wayBill210;
                    break;
            }
            // Draws on the resource bitmap, which is the image returned. Nothing here catches an
            // exception from ExecuteDirective, so it leaves PrintPreview, and the using block
            // still disposes the Graphics.
            using (Graphics g = GraphicsUtil.GetGraphics(previewBitmap))
            {
                PrintDirectiveUtil.ExecuteDirective(g, directives, dataJson);
            }
            return previewBitmap;
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="directives">模板指令</param>
        /// <param name="dataJson">模板数据</param>
        /// <param name="templateType">模板类型</param>
        /// <returns></returns>
        public static bool Print(string printerName, string directives, string dataJson, string templateType = "210")
        {
            string errmsg = "";
            if (string.IsNullOrWhiteSpace(printerName))
            {
                errmsg = "未设置默认打印机";
            }
            else if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printerName))
            {
                errmsg = "您设置的默认打印机不存在";
            }
            if (!String.IsNullOrWhiteSpace(errmsg))
            {
                FrmMainWeb.Instance.ShowMessageInJs(errmsg, "warning");
                LogHelper.LogInstance.Write("打印失败：" + errmsg, LogMessageType.Information);
                return false;
            }
            try
            {
                PrintDocument pd = new PrintDocument();
                // The handler never sets HasMorePages, so each job prints exactly one page.
                pd.PrintPage += new PrintPageEventHandler((sender, e) =>
                {
                    Graphics g = e.Graphics;
                    PrintDirectiveUtil.ExecuteDirective(g, directives, dataJson);
                });
                // An unrecognised template type keeps the printer's default paper size but still
                // gets zero margins.
                SetPrinterPageSize(pd, templateType);
                pd.PrinterSettings.PrinterName = printerName;//指定打印机
                // StandardPrintController prints without the progress dialog that the default
                // Windows Forms controller shows.
                pd.PrintController = new StandardPrintController();
                pd.Print();
                // true only means the job was handed off without an exception, not that paper came
                // out.
                return true;
            }
            catch (Exception e)
            {
                FrmMainWeb.Instance.ShowMessageInJs("打印失败", "warning");
                LogHelper.LogInstance.Write(e, LogMessageType.Error, "Print");
                return false;
            }
        }

        /// <summary>
        /// PaperSize takes hundredths of an inch, so each millimetre size is converted; for
        /// example, 100 x 210 mm becomes 394 x 827.
        /// </summary>
        private static void SetPrinterPageSize(PrintDocument printDocument, string printTemplate = "210")
        {
            //打印边距为零
            printDocument.DefaultPageSettings.Margins = new Margins(0, 0, 0, 0);

            switch (printTemplate)
            {
                case "210":
                    printDocument.DefaultPageSettings.PaperSize = new PaperSize("Elroren210", ConvertMmToInch(100), ConvertMmToInch(210));
                    break;
                case "136":
                    printDocument.DefaultPageSettings.PaperSize = new PaperSize("Elroren136", ConvertMmToInch(100), ConvertMmToInch(136));
                    break;
                case "A4":
                    printDocument.DefaultPageSettings.PaperSize = new PaperSize("ElrorenA4", ConvertMmToInch(210), ConvertMmToInch(297));
                    break;
                case "CaiNiao":// 菜鸟面单
                    printDocument.DefaultPageSettings.PaperSize = new PaperSize("CaiNiao", ConvertMmToInch(100), ConvertMmToInch(180));
                    break;
            }
        }

        /// <summary>
        /// 将mm转换为1/100英寸，一英寸固定为25.4mm
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        private static int ConvertMmToInch(int mm)
        {
            // Convert.ToInt32 rounds to the nearest integer: 210 mm gives 826.77, which becomes
            // 827, and 297 mm gives 1169.29, which becomes 1169.
            return Convert.ToInt32(mm / 25.4 * 100);
        }
    }

}
