using BelmeDex.Models;
using BelmeDex.PrintUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using WebSocket4Net;
using static BelmeDex.Common.CommonEnums;

namespace BelmeDex.Common
{
    /// <summary>
    /// WebSocket client of the push server: each message {"msgData":[{ydCode, templateId, data}, …]}
    /// is stored in the database and printed on the default printer.
    /// </summary>
    public static class SocketHelper
    {
        private const string CollectionName = "printData";

        private static WebSocket _webSocket;

        public static void ServerStart(string appId)
        {
            _webSocket = new WebSocket(ConfigurationManager.AppSettings["socketUrl"] + appId);
            _webSocket.MessageReceived += WebSocket_MessageReceived;
            _webSocket.Error += (sender, e) => LogHelper.LogInstance.Write(e.Exception, LogMessageType.Error, "SocketHelper");
            _webSocket.Open();
        }

        private static void WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                List<PrintInfoModel> datalist = JTokenToModel(JObject.Parse(e.Message)["msgData"]);
                SaveDataToDB(datalist);
                Print(datalist);
            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "SocketHelper.MessageReceived");
            }
        }

        public static bool GetWebSocketState()
        {
            return _webSocket != null && _webSocket.State == WebSocketState.Open;
        }

        public static void Dispose()
        {
            _webSocket?.Close();
        }

        /// <summary>
        /// Makes each pushed item a new, not yet printed record.
        /// </summary>
        public static List<PrintInfoModel> JTokenToModel(JToken msgData)
        {
            return msgData.Select(item => new PrintInfoModel
            {
                id = Guid.NewGuid().ToString("N"),
                ydCode = item.Value<string>("ydCode"),
                templateId = item.Value<string>("templateId"),
                data = item["data"]?.ToString(),
                printStatus = (int)PrintStatus.未打印,
                createTime = DateTime.Now
            }).ToList();
        }

        public static void SaveDataToDB(List<PrintInfoModel> datalist)
        {
            LiteDBHelper.Insert(CollectionName, datalist);
        }

        /// <summary>
        /// Prints each record with its template on the default printer and stores 已打印 for those
        /// printed; a record whose template is missing stays 未打印.
        /// </summary>
        public static void Print(List<PrintInfoModel> datalist)
        {
            string defaultPrinter = CSharePrimaryAbility.GetDefaultPrinter();
            foreach (PrintInfoModel item in datalist)
            {
                TemplateInfo template = PrintTemplateUtil.GetTemplateById(item.templateId);
                if (template == null)
                {
                    FrmMainWeb.Instance?.ShowMessageInJs("打印模板不存在");
                    continue;
                }
                if (PrintUtil.Print(defaultPrinter, template.text, item.data, PrintTemplateUtil.GetTemplateType(template)))
                {
                    item.printStatus = (int)PrintStatus.已打印;
                    LiteDBHelper.Update(CollectionName, item);
                }
            }
        }
    }
}
