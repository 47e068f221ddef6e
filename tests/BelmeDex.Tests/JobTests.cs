using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BelmeDex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelmeDex.Tests
{
    /// <summary>
    /// The jobs of the main window, through the calls the page makes (JsFunctions) and the program's
    /// own parts, with stubs/server and the PDF printer up.
    /// </summary>
    public class JobTests
    {
        public const string ServerUrl = "http://127.0.0.1:18090";

        private readonly AppFixture _app;
        private readonly JsFunctions _page = new JsFunctions();

        public JobTests(AppFixture app)
        {
            _app = app;
            _app.TakeScripts();
        }

        public static string MockData => File.ReadAllText(Path.Combine(Application.StartupPath, "mockData.json"));

        public static int CountPdfs()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf").Length : 0;
        }

        public static int CountDarkPixels(Bitmap image)
        {
            int count = 0;
            for (int x = 0; x < image.Width; x++)
                for (int y = 0; y < image.Height; y++)
                    if (image.GetPixel(x, y).GetBrightness() < 0.5) count++;
            return count;
        }

        private JObject TaskList(string ydcode, int printStatus, string startTime = "", string endTime = "", int pageSize = 10, int pageIndex = 1)
        {
            return JObject.Parse(_page.net_getPrintTaskList(ydcode, printStatus, startTime, endTime, pageSize, pageIndex));
        }

        private static string[] YdCodes(JObject list)
        {
            return list["data"].Select(t => t.Value<string>("ydCode")).ToArray();
        }

        [Fact]
        public void AppIdIsMadeOnceAndKeptInConfig()
        {
            string appId = _page.net_getAppId();

            Assert.Matches("^[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}-[0-9A-Z]{4}$", appId);
            Assert.Equal(appId, _page.net_getAppId());
            CacheUtil.LoadDataSetFromLocal();
            Assert.Equal(appId, _page.net_getAppId());
        }

        [Fact]
        public void DefaultPrinterSurvivesSaveAndReload()
        {
            try
            {
                Assert.True(_page.net_setDefaultPrinter("Office-Printer"));
                Assert.Equal("Office-Printer", _page.net_getDefaultPrinter());
                CacheUtil.SaveDataSetToLocal();
                CacheUtil.LoadDataSetFromLocal();
                Assert.Equal("Office-Printer", _page.net_getDefaultPrinter());
            }
            finally
            {
                _page.net_setDefaultPrinter("PDF");
                CacheUtil.SaveDataSetToLocal();
            }
        }

        private string PdfPrinterStatus()
        {
            return JArray.Parse(_page.net_getPrinterList()).Single(p => p.Value<string>("printerName") == "PDF").Value<string>("printerStatus");
        }

        private static void Cups(string command)
        {
            using (var process = System.Diagnostics.Process.Start(command, "PDF"))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void PrinterListHasThePdfQueueAndItsStatus()
        {
            Assert.Contains(PdfPrinterStatus(), new[] { "空闲", "正在打印" });

            Cups("cupsdisable");
            try
            {
                Assert.Equal("离线", PdfPrinterStatus());
            }
            finally
            {
                Cups("cupsenable");
            }
        }

        [Fact]
        public void CacheTableIsSavedUnderTheGivenName()
        {
            DataTable table = CacheUtil.GetCacheTable("cacheTestSource");
            table.Rows.Add("value");
            try
            {
                CacheUtil.SaveCacheTable(table, "cacheTestTarget");

                Assert.Equal("value", CacheUtil.GetCacheScalar("cacheTestTarget"));
            }
            finally
            {
                CacheUtil.RemoveCacheTable("cacheTestSource");
                CacheUtil.RemoveCacheTable("cacheTestTarget");
            }
        }

        [Fact]
        public void PreviewIsAPngDrawnFromTheTemplate()
        {
            string image = _page.net_getPrintPreviewImage("10001", MockData);

            Assert.StartsWith("data:image/png;base64,", image);
            using (var bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image.Substring(image.IndexOf(',') + 1)))))
            {
                Assert.Equal(new Size(378, 514), bitmap.Size);
                Assert.True(CountDarkPixels(bitmap) > 1000);
            }

            Assert.Equal("", _page.net_getPrintPreviewImage("no-such-template", MockData));
            Assert.Contains("打印模板不存在", _app.TakeScripts());
        }

        [Fact]
        public void TaskListFiltersPagesDeletesAndExpires()
        {
            string prefix = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
            DateTime now = DateTime.Now;
            var records = new List<PrintInfoModel>
            {
                new PrintInfoModel { id = Guid.NewGuid().ToString("N"), ydCode = prefix + "-1", templateId = "10001", data = "{}", printStatus = 1, createTime = now.AddDays(-2) },
                new PrintInfoModel { id = Guid.NewGuid().ToString("N"), ydCode = prefix + "-2", templateId = "10001", data = "{}", printStatus = 2, createTime = now.AddDays(-1) },
                new PrintInfoModel { id = Guid.NewGuid().ToString("N"), ydCode = prefix + "-3", templateId = "10001", data = "{}", printStatus = 2, createTime = now },
                new PrintInfoModel { id = Guid.NewGuid().ToString("N"), ydCode = prefix + "-4", templateId = "10001", data = "{}", printStatus = 1, createTime = now.AddDays(-31) }
            };
            SocketHelper.SaveDataToDB(records);

            JObject all = TaskList(prefix, 0);
            Assert.Equal(4, all.Value<int>("dataCount"));
            Assert.Equal(new[] { prefix + "-3", prefix + "-2", prefix + "-1", prefix + "-4" }, YdCodes(all));
            Assert.Equal(new[] { prefix + "-3", prefix + "-2" }, YdCodes(TaskList(prefix, 2)));
            string yesterday = now.AddDays(-1).ToString("yyyy-MM-dd");
            Assert.Equal(new[] { prefix + "-2" }, YdCodes(TaskList(prefix, 0, yesterday, yesterday)));
            Assert.Equal(new[] { prefix + "-3" }, YdCodes(TaskList(prefix, 0, now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss"), "")));
            JObject secondPage = TaskList(prefix, 0, pageSize: 3, pageIndex: 2);
            Assert.Equal(4, secondPage.Value<int>("dataCount"));
            Assert.Equal(new[] { prefix + "-4" }, YdCodes(secondPage));

            Assert.True(_page.net_deleteTaskByID(JsonConvert.SerializeObject(new[] { records[0].id, records[1].id })));
            Assert.Equal(new[] { prefix + "-3", prefix + "-4" }, YdCodes(TaskList(prefix, 0)));
            CSharePrimaryAbility.DeleteExpireData();
            Assert.Equal(new[] { prefix + "-3" }, YdCodes(TaskList(prefix, 0)));
        }

        [Fact]
        public void StoreKeepsWorkingPastTheCheckpointOfItsLog()
        {
            // About 1200 pages of 8 KB: LiteDB copies its log into the data file once the log
            // passes 1000 pages.
            string prefix = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var records = Enumerable.Range(0, 600).Select(i => new PrintInfoModel { id = Guid.NewGuid().ToString("N"), ydCode = prefix + "-" + i, templateId = "10001", data = new string('x', 16000), printStatus = 1, createTime = DateTime.Now }).ToList();

            SocketHelper.SaveDataToDB(records);
            Assert.Equal(600, TaskList(prefix, 0).Value<int>("dataCount"));
            Assert.True(_page.net_deleteTaskByID(JsonConvert.SerializeObject(records.Select(r => r.id))));
            Assert.Equal(0, TaskList(prefix, 0).Value<int>("dataCount"));
        }

        [Fact]
        public void BatchPrintMakesAPdfOnTheDefaultPrinter()
        {
            int pdfs = CountPdfs();
            var items = new JArray(new JObject { { "templateId", "20001" }, { "data", JObject.Parse(MockData) } });

            Assert.True(_page.net_batchPrint(items.ToString()));
            AppFixture.WaitFor(() => CountPdfs() > pdfs);

            Assert.False(_page.net_batchPrint("[{\"templateId\":\"no-such-template\",\"data\":{}}]"));
            Assert.Contains("打印模板不存在", _app.TakeScripts());
        }

        [Fact]
        public void PushedJobIsStoredAndPrinted()
        {
            Assert.True(_page.net_getWebSocketState());
            string ydCode = "P" + Guid.NewGuid().ToString("N").Substring(0, 12);
            int pdfs = CountPdfs();
            var message = new JObject { { "msgData", new JArray(new JObject { { "ydCode", ydCode }, { "templateId", "10001" }, { "data", JObject.Parse(MockData) } }) } };

            using (var client = new WebClient())
            {
                client.UploadString(ServerUrl + "/push/" + _page.net_getAppId(), message.ToString());
            }

            AppFixture.WaitFor(() => TaskList(ydCode, 2).Value<int>("dataCount") == 1);
            AppFixture.WaitFor(() => CountPdfs() > pdfs);
        }

        [Fact]
        public void RefreshWritesTemplatesThatAreReadWhenNoListIsLoaded()
        {
            string file = Path.Combine(Application.StartupPath, "Templates", "10001");
            File.Delete(file);

            _page.net_refreshTemplates();

            Assert.Contains("模板刷新成功", _app.TakeScripts());
            Assert.True(File.Exists(file));
            var templates = AppContext.TemplateInfoList;
            try
            {
                AppContext.TemplateInfoList = null;
                Assert.Equal(templates.Single(t => t.id == "10001").text, PrintTemplateUtil.GetTemplateById("10001").text);
            }
            finally
            {
                AppContext.TemplateInfoList = templates;
            }
        }

        [Fact]
        public void NewerVersionIsFoundAndThePageIsTold()
        {
            AppContext.IsNewVersion = false;
            _app.TakeScripts();

            Assert.False(CSharePrimaryAbility.SystemUpdateNeed());

            Assert.True(_page.net_IsNewVersion());
            Assert.Contains("webApi.update_new_version()", _app.TakeScripts());
            Assert.Equal(ServerUrl + "/data/printclient/printUpdateList.xml", AppContext.updateXml);
            Assert.Equal("V20.1", _page.net_getVersionNo());

            // 20.10 is newer than the server's 20.2.
            AppContext.AppVersion = "20.10";
            try
            {
                Assert.False(CSharePrimaryAbility.SystemUpdateNeed());
                Assert.False(_page.net_IsNewVersion());
            }
            finally
            {
                AppContext.AppVersion = "20.1";
            }
        }

        [Fact]
        public void OpenApiFailuresGiveNoData()
        {
            string openUrl = WebApiUtil.openUrl;
            try
            {
                // Nothing listens on port 1: every attempt fails and no answer comes back.
                WebApiUtil.openUrl = "http://127.0.0.1:1/router/rest";
                Assert.Null(WebApiUtil.GetResultFromOpenApi(new Dictionary<string, object>(), "printclient.version.get"));

                // An address that no request can be made to.
                WebApiUtil.openUrl = "no-such-scheme://host";
                Assert.Empty(WebApiUtil.GetResultFromOpenApi(new Dictionary<string, object>(), "printclient.version.get"));
                Assert.Null(new RequestApi().GetVersion());
            }
            finally
            {
                WebApiUtil.openUrl = openUrl;
            }
        }

        [Fact]
        public void SharedMemoryKeepsTheWindowHandle()
        {
            string name = "Local\\test" + Guid.NewGuid().ToString("N");
            MemoryMappedFile memory = MemoryMappedFile.CreateMMF(name, MemoryMappedFile.FileAccess.ReadWrite, sizeof(long));

            memory.WriteHandle(new IntPtr(0x1234));

            Assert.Equal(new IntPtr(0x1234), MemoryMappedFile.ReadHandle(name));
            Assert.Throws<SharedMemoryException>(() => MemoryMappedFile.ReadHandle(name + "-unknown"));
        }

        [Fact]
        public void LogLinesGoToTheFileOfTheDay()
        {
            string text = "log test " + Guid.NewGuid();

            LogHelper.LogInstance.Write(text, LogMessageType.Information);

            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains("\t" + text + "\n", File.ReadAllText(file));
            Assert.EndsWith("\t" + text + "\n", $"{new LogMessage(text, LogMessageType.Information)}");
        }
    }
}
