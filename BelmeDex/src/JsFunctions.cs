/*
 * Holds the methods the embedded page calls from its script (exposed through Blink.GlobalObject).
 * They return plain strings, JSON text or booleans. Each method hands its work to helpers for
 * printers, print templates, printing, the local LiteDB task store, the socket service and
 * updates. Some methods report results back to the page as messages through FrmMainWeb.Instance.
 */
using DSkin.DirectUI;
using BelmeDex.Common;
using BelmeDex.Models;
using BelmeDex.PrintUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;
using static BelmeDex.Common.CommonEnums;

namespace BelmeDex
{
    /// <summary>
    /// Only the methods marked with JSFunctionAttribute are exposed to the page.
    /// </summary>
    public class JsFunctions
    {
        /// <summary>
        /// 获取获取帐户ID
        /// </summary>
        /// <returns> 返回账户ID </returns>
        [JSFunctionAttribute]
        public string net_getAppId()
        {
            return CSharePrimaryAbility.GetAppId();
        }

        /// <summary>
        /// 获取打印机列表
        /// </summary>
        /// <returns>返回打印机列表</returns>
        [JSFunctionAttribute]
        public string net_getPrinterList()
        {
            return CSharePrimaryAbility.GetPrintList();
        }

        /// <summary>
        /// 获取默认打印机
        /// </summary>
        /// <returns>返回默认打印机</returns>
        [JSFunctionAttribute]
        public string net_getDefaultPrinter()
        {
            return CSharePrimaryAbility.GetDefaultPrinter();
        }

        [JSFunctionAttribute]
        public bool net_setDefaultPrinter(string printerName)
        {
            return CSharePrimaryAbility.SetDefaultPrinter(printerName);
        }

        /// <summary>
        /// 预览图片
        /// </summary>
        /// <param name="templateId">模板ID</param>
        /// <param name="dataJson">数据Json</param>
        /// <returns>返回base64的预览图地址</returns>
        [JSFunctionAttribute]
        public string net_getPrintPreviewImage(string templateId, string dataJson)
        {
            // 获取本地模板
            TemplateInfo template = PrintTemplateUtil.GetTemplateById(templateId);
            // When the template is missing, the page gets a warning message and an empty string
            // instead of an image.
            if (template == null)
            {
                FrmMainWeb.Instance.ShowMessageInJs("打印模板不存在");
                return "";
            }

            string templateContent = template.text;
            string templateType = PrintTemplateUtil.GetTemplateType(template);
            // The preview is rendered from the template text and the data JSON, then returned as
            // base64 text.
            var img = PrintUtil.PrintPreview(templateContent, dataJson, templateType);

            return TypeUtil.ImageToBase64(img);
        }

        [JSFunctionAttribute]
        public string net_getPrintTaskList(string ydcode, int printStatus, string startTime, string endTime, int pageSize, int pageIndex)
        {
            int dataCount;
            // Reads one page of tasks from the "printData" collection, filtered by code, status
            // and time range; dataCount is filled in through the out parameter.
            var resultList = LiteDBHelper.GetList<PrintInfoModel>("printData", ydcode, printStatus, startTime, endTime, out dataCount, pageSize, pageIndex);

            var obj = new Dictionary<string, object>()
            {
                {"dataCount",dataCount },
                {"data",resultList },
            };
            // The page receives JSON of the form {"dataCount": n, "data": [...]}.
            return JsonConvert.SerializeObject(obj);
        }


        [JSFunctionAttribute]
        public bool net_deleteTaskByID(string ids)
        {
            // ids must be a JSON array of strings, for example ["a","b"].
            var idList = JsonConvert.DeserializeObject<List<string>>(ids);
            return LiteDBHelper.DeleteByIds<PrintInfoModel>("printData", idList);
        }

        [JSFunctionAttribute]
        public bool net_batchPrint(string dataJson)
        {
            JArray dataJsonArray = JsonConvert.DeserializeObject<JArray>(dataJson);
            // The default printer is read once, and every item in the batch prints to it.
            string defaultPrinter = CSharePrimaryAbility.GetDefaultPrinter();

            foreach (var dataJsonItem in dataJsonArray)
            {
                // 获取本地模板
                string templateId = dataJsonItem.Value<string>("templateId");

                TemplateInfo template = PrintTemplateUtil.GetTemplateById(templateId);
                // A missing template stops the batch and returns false; items earlier in the array
                // have already been printed.
                if (template == null)
                {
                    FrmMainWeb.Instance.ShowMessageInJs("打印模板不存在");
                    return false;
                }

                string templateContent = template.text;
                string templateType = PrintTemplateUtil.GetTemplateType(template);
                // Each item needs a "templateId" and a "data" field; the data is passed on as JSON
                // text.
                PrintUtil.Print(defaultPrinter, templateContent, dataJsonItem["data"].ToString(), templateType);
            }
            return true;
        }



        [JSFunctionAttribute]
        public void net_SetWindowState(int status)
        {
            // 0 minimizes, 1 maximizes and 2 restores; any other value is ignored.
            switch (status)
            {
                case 0:
                    FrmMainWeb.Instance.WindowState = FormWindowState.Minimized;
                    break;
                case 1:
                    FrmMainWeb.Instance.WindowState = FormWindowState.Maximized;
                    break;
                case 2:
                    FrmMainWeb.Instance.WindowState = FormWindowState.Normal;
                    break;
            }
        }

        [JSFunctionAttribute]
        public void net_CloseWindow()
        {
            // Closing from the page only hides the window to the tray; the program keeps running.
            FrmMainWeb.Instance.HideForm();
        }

        [JSFunctionAttribute]
        public bool net_getWebSocketState()
        {
            return SocketHelper.GetWebSocketState();
        }

        [JSFunctionAttribute]
        public void net_SystemUpgrade()
        {
            CSharePrimaryAbility.StartAutoUpdater("0");
        }

        [JSFunctionAttribute]
        public bool net_IsNewVersion()
        {
            return AppContext.IsNewVersion;
        }

        [JSFunctionAttribute]
        public string net_getVersionNo()
        {
            return CSharePrimaryAbility.GetVersionNo();
        }

        [JSFunctionAttribute]
        public void net_refreshTemplates()
        {
            var templateList = new RequestApi().GetTemplates("");

            // If fetching the templates fails (null result), the in-memory list is kept and the
            // local templates are not updated.
            if (templateList != null)
            {
                AppContext.TemplateInfoList = templateList;
                PrintTemplateUtil.UpdateLocalTemplates();
            }

            string message = "模板刷新成功";
            string messageType = "success";

            // A null result turns the success message into a warning.
            if (templateList == null)
            {
                message = "模板刷新失败";
                messageType = "warning";
            }

            FrmMainWeb.Instance.ShowMessageInJs(message, messageType);
        }
    }
}
