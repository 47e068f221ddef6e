/*
 * Holds the print client's shared state and core services: an in-memory DataSet cache saved as an
 * XML file beside the executable, client id generation, printer listing and default-printer
 * choice, and the self-update flow. CacheUtil keeps one static DataSet that each cache call
 * creates on first use; writes set a dirty flag, and only SaveDataSetToLocal puts the set on disk.
 * LoadDataSetFromLocal replaces the whole set, so it belongs before any cache reads or writes, or
 * unsaved entries are lost. CSharePrimaryAbility builds the app id and default printer on that
 * cache. Its update checks compare the server version, may replace AppContext.updateXml, then
 * either prompt and start the updater process or set IsNewVersion, which notifies the main form's
 * web page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Printing;
using BelmeDex.Common;
using BelmeDex.Models;
using System.Net;
using System.IO;
using System.Threading.Tasks;

namespace BelmeDex
{
    public static class AppContext
    {
        /// <summary>
        /// 缓存物流数据组装格式化数据
        /// </summary>
        public static List<TemplateInfo> TemplateInfoList { get; set; }

        /// <summary>
        /// 是否有新版本提醒
        /// </summary>
        public static bool IsNewVersion
        {
            get { return _isNewVersion; }
            set
            {
                // The page script runs only when the main form exists and the flag actually
                // changes, so setting the same value twice does not notify the page again.
                if (FrmMainWeb.Instance != null && _isNewVersion != value)
                {
                    _isNewVersion = value;
                    FrmMainWeb.Instance.ExecuteJs("webApi.update_new_version()");
                }
                // The field is stored even when no form exists yet, so a later read still reflects
                // the last check.
                _isNewVersion = value;
            }
        }

        /// <summary>
        /// 当前版本号
        /// </summary>
        public static string AppVersion = "20.1";

        /// <summary>
        /// Starts false, so the page is notified only after a check first finds a newer version.
        /// </summary>
        private static bool _isNewVersion = false;

        /// <summary>
        /// 升级日志下载地址
        /// </summary>
        public static string updateXml = "http://ver1.printhost.example/data/printclient/printUpdateList.xml";
    }

    /// <summary>
    /// 本地缓存工具
    /// </summary>
    public static class CacheUtil
    {
        #region 静态属性

        /// <summary>
        /// Null until first use; each cache method creates it on demand, and
        /// LoadCommonCacheFromLocal replaces it.
        /// </summary>
        private static System.Data.DataSet CommonDataSet { get; set; }

        internal static string Key = "CHANGE_ME_16CHAR";

        /// <summary>
        /// Set by every write path and never cleared here, so after the first change each later
        /// SaveDataSetToLocal call rewrites the file.
        /// </summary>
        private static bool _isCacheDataSetChanged = false;
        private static string _directoryPath = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string _cacheFileName = "config.dat";
        #endregion

        #region 静态方法

        /// <summary>
        /// Uses Rijndael with its default 128-bit block (AES) in ECB mode with PKCS7 padding, keyed
        /// by the UTF-8 bytes of the key, and returns Base64. The key must encode to 16, 24 or 32
        /// bytes or assigning it throws; a null or empty key falls back to Key.
        /// </summary>
        public static string Encrypt(string encryptStr, string key = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = Key;
            }
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] encryptArray = System.Text.Encoding.UTF8.GetBytes(encryptStr);
            var rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            var cTransform = rDel.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(encryptArray, 0, encryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// Reverses Encrypt: the input must be valid Base64 produced with the same key and
        /// settings, otherwise FromBase64String or the final block throws.
        /// </summary>
        public static string Decrypt(string decryptStr, string key = null)
        {
            if (string.IsNullOrEmpty(key))
            {
                key = Key;
            }
            byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] decryptArray = Convert.FromBase64String(decryptStr);
            var rDel = new System.Security.Cryptography.RijndaelManaged();
            rDel.Key = keyArray;
            rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
            rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            var cTransform = rDel.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(decryptArray, 0, decryptArray.Length);
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Returns the cached table of that name, or creates and registers a new one with four
        /// string columns plus CreateTime. CreateTime's default is reset to the current time on
        /// every call, so rows added after a call are stamped with the time of that call. Any
        /// exception yields a new table that has no columns and is not part of the cache.
        /// </summary>
        public static DataTable GetCacheTable(string tableName)
        {
            try
            {
                CommonDataSet = CommonDataSet ?? new DataSet();
                DataTable cacheTable = null;
                if (CommonDataSet.Tables != null && CommonDataSet.Tables.Count > 0)
                {
                    if (CommonDataSet.Tables.Contains(tableName))
                    {
                        cacheTable = CommonDataSet.Tables[tableName];
                    }
                }
                if (cacheTable == null)
                {
                    cacheTable = new DataTable(tableName);
                    cacheTable.Columns.Add("Column1", typeof(string));
                    cacheTable.Columns.Add("Column2", typeof(string));
                    cacheTable.Columns.Add("Column3", typeof(string));
                    cacheTable.Columns.Add("Column4", typeof(string));
                    cacheTable.Columns.Add("CreateTime", typeof(DateTime));
                    CommonDataSet.Tables.Add(cacheTable);
                }
                if (cacheTable.Columns.Contains("CreateTime"))
                {
                    cacheTable.Columns["CreateTime"].DefaultValue = DateTime.Now;
                }
                return cacheTable;
            }
            catch (Exception ex)
            {
                var dataTable = new DataTable(tableName);
                return dataTable;
            }

        }

        /// <summary>
        /// Reads the first cell of the first row; a null cell gives "", while an empty or missing
        /// table gives defaultValue.
        /// </summary>
        public static string GetCacheScalar(string tableName, string defaultValue = "")
        {
            var cache = GetCacheTable(tableName);
            return cache.Rows.Count > 0 ? cache.Rows[0][0]?.ToString() ?? "" : defaultValue;
        }

        /// <summary>
        /// A null or row-less table is ignored, so this cannot clear an entry; use RemoveCacheTable
        /// for that. A copy is stored, so later edits to the caller's table do not reach the cache,
        /// and any table already under that name is replaced.
        /// </summary>
        public static void SaveCacheTable(DataTable table, string tableName = null)
        {
            if (table == null || table.Rows.Count < 1)
                return;

            _isCacheDataSetChanged = true;

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = table.TableName;
            }
            CommonDataSet = CommonDataSet ?? new DataSet();
            if (CommonDataSet.Tables.Contains(tableName))
            {
                CommonDataSet.Tables.Remove(tableName);
            }
            DataTable copy = table.Copy();
            copy.TableName = tableName;
            CommonDataSet.Tables.Add(copy);
        }

        public static void RemoveCacheTable(string tableName)
        {
            CommonDataSet = CommonDataSet ?? new DataSet();
            if (CommonDataSet.Tables.Contains(tableName))
            {
                _isCacheDataSetChanged = true;
                CommonDataSet.Tables.Remove(tableName);
            }
        }

        /// <summary>
        /// The four values fill Column1 to Column4 in order, and CreateTime takes its default set
        /// by GetCacheTable.
        /// </summary>
        public static void SaveCacheItem(string tableName, string column1, string column2 = "", string column3 = "", string column4 = "")
        {
            _isCacheDataSetChanged = true;
            var cacheTable = GetCacheTable(tableName);
            cacheTable.Rows.Add(column1, column2, column3, column4);
        }

        /// <summary>
        /// Removing first leaves exactly one row. For example SaveCacheScalar("defaultPrinterKey",
        /// "Printer A") followed by GetCacheScalar("defaultPrinterKey") returns "Printer A".
        /// </summary>
        public static void SaveCacheScalar(string tableName, string scalarValue)
        {
            RemoveCacheTable(tableName);
  
            SaveCacheItem(tableName, scalarValue);
        }

        #region 磁盘操作

        /// <summary>
        /// Returns true without writing when nothing changed or the set is empty, so callers cannot
        /// tell a skipped save from a successful one.
        /// </summary>
        private static bool SaveCommonCacheToLocal()
        {
            if (_isCacheDataSetChanged && CommonDataSet != null && CommonDataSet.Tables.Count > 0)
            {
                return SaveToLocalCache(CommonDataSet, _cacheFileName);
            }
            return true;
        }

        private static void LoadCommonCacheFromLocal()
        {
            CommonDataSet = LoadFromLocalCache(_cacheFileName);
        }

        public static bool SaveToLocalCache(DataSet dataSet, string cacheName)
        {
            try
            {
                if (!Directory.Exists(_directoryPath))
                {
                    Directory.CreateDirectory(_directoryPath);
                }
                // Writing the schema with the data lets ReadXml restore column types such as the
                // DateTime CreateTime column.
                dataSet.WriteXml(Path.Combine(_directoryPath, cacheName), XmlWriteMode.WriteSchema);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A missing or unreadable file yields an empty DataSet, and read errors are swallowed.
        /// </summary>
        public static DataSet LoadFromLocalCache(string cacheName)
        {
            var dataSet = new DataSet();
            try
            {
                var filePath = Path.Combine(_directoryPath, cacheName);
                if (File.Exists(filePath))
                    dataSet.ReadXml(filePath);
            }
            catch
            {
            }
            return dataSet;
        }

        public static bool DeleteLocalCacheFile()
        {
            try
            {
                //删除缓存文件
                string filePath = Path.Combine(_directoryPath, _cacheFileName);
                // A missing file counts as already deleted and returns true.
                if (!Directory.Exists(_directoryPath) || !File.Exists(filePath))
                {
                    return true;
                }
                File.Delete(filePath);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves only to disk; the in-memory set stays as it is.
        /// </summary>
        public static bool SaveDataSetToLocal()
        {
            return SaveCommonCacheToLocal();
        }
        public static void LoadDataSetFromLocal()
        {
            Console.WriteLine($"读取缓存开始：{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff")}");

            LoadCommonCacheFromLocal();
            Console.WriteLine($"读取缓存结束：{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff")}");
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// 打印助手核心方法类
    /// </summary>
    public static class CSharePrimaryAbility
    {
        private const string _appId_key16 = "_appId_key16";
        private const string _default_printer_name = "defaultPrinterKey";

        #region APPID

        /// <summary>
        /// 获取客户端AppId,16位值
        /// </summary>
        public static string GetAppId()
        {
            // The id is created once and saved to disk at once, so it stays the same across
            // restarts as long as the cache file survives.
            string appId = CacheUtil.GetCacheScalar(_appId_key16, "");
            if (string.IsNullOrEmpty(appId))
            {
                appId = GuidTo16String();
                CacheUtil.SaveCacheScalar(_appId_key16, appId);
                CacheUtil.SaveDataSetToLocal();
            }
            return appId;
        }

        /// <summary>
        /// Produces 16 characters grouped in fours, 19 in total. For example "ABCD1234EFGH5678"
        /// becomes "ABCD-1234-EFGH-5678": a hyphen follows positions 4, 8 and 12, but not 16,
        /// because i is no longer below the length.
        /// </summary>
        public static string GuidTo16String()
        {
            string code = GenerateUniqueText(16);
            var chars = new List<char>();
            for (int i = 1; i <= code.Length; i++)
            {
                chars.Add(code[i - 1]);
                if (i % 4 == 0 && i < code.Length)
                    chars.Add('-');
            }
            return string.Join("", chars.ToArray());
        }

        /// <param name="num">生成位数，最大16</param>
        public static string GenerateUniqueText(int num)
        {
            var result = string.Empty;
            var codeSerial = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            char[] arrChar = new char[num];
            Guid g = Guid.NewGuid();
            byte[] by = g.ToByteArray();

            for (int i = 0; i < num; i++)
            {
                // Each character adds byte i and byte num-i-1 of the GUID and takes the sum modulo
                // 35 as an index. For example 10 + 30 = 40, and 40 % 35 = 5 gives '5'. A GUID has
                // 16 bytes, so num above 16 indexes past the array and throws.
                arrChar[i] = codeSerial[(by[i] + by[num - i - 1]) % 35];
            }
            foreach (var character in arrChar)
            {
                result += character.ToString();
            }
            return result;
        }

        /// <summary>
        /// Generates 400,000 ids and shows a message for any id whose length is not 19 or that
        /// repeats an earlier one; List.Contains scans the whole list on each step.
        /// </summary>
        public static void CheckOnce()
        {
            List<string> checkList = new List<string>();
            for (int i = 0; i < 400000; i++)
            {
                var ccc = GuidTo16String();
                if (ccc.Length != 19)
                {
                    MessageBox.Show("存在错误位数值" + ccc);
                }

                if (checkList.Contains(ccc))
                {
                    MessageBox.Show("存在重复");
                }

                checkList.Add(ccc);
            }
        }

        /// <summary>
        /// 给每一条数据设置一个唯一ID（Guid算法）
        /// </summary>
        public static long GuidToLongID()
        {
            // Takes the first 8 of the GUID's 16 bytes as a signed 64-bit value, so the result can
            // be negative.
            byte[] buffer = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(buffer, 0);
        }

        #endregion

        #region 获取打印机列表

        /// <summary>
        /// Returns a JSON array of objects with printerName and printerStatus, where the status is
        /// the enum member name as text, for example "空闲" for status 3. A value with no matching
        /// member is written as its number.
        /// </summary>
        public static string GetPrintList()
        {
            List<string> printList = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            JArray jArray = new JArray();
            foreach (var val in printList)
            {
                JObject jObject = new JObject
                {
                    { "printerName" ,val},
                    { "printerStatus" ,GetPrinterStat(val).ToString() }
                };
                jArray.Add(jObject);
            }
            return JsonConvert.SerializeObject(jArray);
        }

        /// <summary>
        /// Members without a value continue from 其他状态 = 1, so 未知 is 2, 空闲 3, 正在打印 4, 预热 5 and 停止打印
        /// 6.
        /// </summary>
        private enum PrinterStatus
        {
            打印中 = 8,
            其他状态 = 1,
            未知,
            空闲,
            正在打印,
            预热,
            停止打印,
            离线 = 7,
        }

        private static PrinterStatus GetPrinterStat(string PrinterDevice)
        {
            // Starts at 0, which no member has, and is overwritten by the WMI value.
            PrinterStatus status = new PrinterStatus();
            //  打开打印机
            string escapedDevice = (PrinterDevice ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // Backslashes and single quotes are escaped first, so a network name such as
            // \\server\printer still forms a valid WMI object path inside the quotes.
            string strPrinter = "win32_printer.DeviceId='" + escapedDevice + "'";
            using (ManagementObject mo = new ManagementObject(strPrinter))
            {
                mo.Get();
                // 读取状态属性并将其转换为PrinterStatus
                status = (PrinterStatus)Convert.ToInt32(mo.Properties["PrinterStatus"].Value);
            }
            return status;
        }

        #endregion

        /// <summary>
        /// 设置默认打印机
        /// </summary>
        public static bool SetDefaultPrinter(string printerName)
        {
            try
            {
                // Only the in-memory cache changes; the choice reaches disk when
                // SaveDataSetToLocal is next called, and the Windows default printer is not
                // changed.
                CacheUtil.SaveCacheScalar(_default_printer_name, printerName);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取默认打印机
        /// </summary>
        public static string GetDefaultPrinter()
        {
            // A printer chosen through SetDefaultPrinter takes priority; otherwise a new
            // PrintDocument reports the system default printer's name.
            string printerName = CacheUtil.GetCacheScalar(_default_printer_name);
            if (string.IsNullOrEmpty(printerName))
            {
                //获取系统默认打印机
                PrintDocument doc = new PrintDocument();
                printerName = doc.PrinterSettings.PrinterName;
            }
            return printerName;
        }

        #region 更新系统

        /// <summary>
        /// 检测系统是否有可用更新         
        /// </summary>
        public static void CheckSystemUpdate()
        {
            //异步检测系统是否有可用更新
            Task.Factory.StartNew(() =>
            {
                // Runs on a worker thread, so errors such as an unreachable server or a version
                // string that System.Version cannot parse are logged instead of reaching the UI.
                try
                {
                    var apiMethod = new RequestApi();
                    var versionModel = apiMethod.GetVersion();
                    // System.Version compares each part as a number, so "20.1" is below "20.10",
                    // and "20.9" is below "20.10".
                    if (new Version(AppContext.AppVersion) < new Version(versionModel.version))
                    {
                        if (!string.IsNullOrEmpty(versionModel.downloadUrl))
                        {
                            // A download list URL from the server replaces the built-in one, and
                            // StartAutoUpdater later passes it to the updater.
                            AppContext.updateXml = versionModel.downloadUrl;
                        }

                        if (versionModel.forceUpdate == "1")
                        {
                            //有强制更新的要求
                            FrmMainWeb.Instance.Invoke(new Action(() =>
                            {
                                string message = $"发现新版本：V{versionModel.version}， 是否立即更新？";
                                if (MessageBox.Show(message, "打印组件升级提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
                                {
                                    StartAutoUpdater(versionModel.downloadUpdater);
                                }
                                else
                                {
                                    // Declining a forced update closes the main form, with
                                    // AllowExitApp set so that the close goes ahead.
                                    FrmMainWeb.Instance.AllowExitApp = true;
                                    FrmMainWeb.Instance.Close();
                                }
                            }));
                        }
                        else//无强制更新要求
                        {
                            AppContext.IsNewVersion = true;
                        }
                    }
                    else
                    {
                        AppContext.IsNewVersion = false;
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Write(ex, LogMessageType.Error, "SystemUpdateNeed");
                }
            });
        }

        /// <summary>
        /// 检测系统是否有可用更新 [同步]        
        /// </summary>
        public static bool SystemUpdateNeed()
        {
            // Does the same check as CheckSystemUpdate on the calling thread; it returns true only
            // when a forced update was accepted and the updater was started.
            try
            {
                var apiMethod = new RequestApi();
                var versionModel = apiMethod.GetVersion();
                if (new Version(AppContext.AppVersion) < new Version(versionModel.version))
                {
                    if (!string.IsNullOrEmpty(versionModel.downloadUrl))
                    {
                        AppContext.updateXml = versionModel.downloadUrl;
                    }

                    if (versionModel.forceUpdate == "1")
                    {
                        //有强制更新的要求
                        string message = $"发现新版本：V{versionModel.version}， 是否立即更新？";
                        // No button set is passed, so the box shows only OK.
                        if (MessageBox.Show(message, "打印组件升级提示") == DialogResult.OK)
                        {
                            StartAutoUpdater(versionModel.downloadUpdater);
                            return true;
                        }
                    }
                    else//无强制更新要求
                    {
                        AppContext.IsNewVersion = true;
                    }
                }
                else
                {
                    AppContext.IsNewVersion = false;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "SystemUpdateNeed");
                return false;
            }
        }


        /// <summary>
        /// 升级更新程序
        /// </summary>
        /// <param name="downloadUpdater">更新下载器：强制更新0：1</param>
        public static void StartAutoUpdater(string downloadUpdater = "0")
        {
            // The updater is fetched when it is missing, or always when the server sets
            // downloadUpdater to "1", so a stale copy gets replaced; a failed download cancels the
            // update without any message.
            var filePath = Path.Combine(Application.StartupPath, "SysAutoUpdater.exe");
            if (!File.Exists(filePath) || downloadUpdater == "1")
            {
                if (!DownLoadRemoteFile("SysAutoUpdater.exe", filePath))
                {
                    return;
                }
            }

            // Double quotes are stripped from both paths so that neither value can end its quoted
            // argument early.
            var updateArg = $"app=\"{System.Windows.Forms.Application.ExecutablePath.Replace("\"", "")}\" list=\"{(AppContext.updateXml ?? "").Replace("\"", "")}\"";
            ProcessStartInfo startInfo = new ProcessStartInfo(filePath)
            {
                Arguments = updateArg,
                CreateNoWindow = true
            };
            // The updater starts without a window, and this process does not wait for it to
            // finish.
            Process.Start(startInfo);
        }

        /// <summary>
        /// 下载资源到本地
        /// </summary>
        /// <param name="fileName">升级器文件</param>
        /// <param name="localPath">本地保存路径</param>
        public static bool DownLoadRemoteFile(string fileName, string localPath)
        {
            try
            {
                string url = $"https://ver1.printhost.example/data/printclient/{fileName}?rid={Guid.NewGuid().ToString("N")}";
                if (File.Exists(localPath))
                {
                    // Clearing attributes such as read-only lets DownloadFile overwrite an
                    // existing copy.
                    File.SetAttributes(localPath, FileAttributes.Normal);
                }
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add("Pragma", "no-cache");
                    wc.Headers.Add("Host", "ver1.printhost.example");
                    wc.DownloadFile(url, localPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any network or file error returns false, which StartAutoUpdater takes as a
                // reason to stop.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Delegates the removal of expired entries in the printData store to LiteDBHelper.
        /// </summary>
        public static void DeleteExpireData()
        {
            LiteDBHelper.DeleteExpireData("printData");
        }

        public static string GetVersionNo()
        {
            // Prefixes the version with "V", so 20.1 becomes "V20.1".
            return "V" + AppContext.AppVersion;
        }
    }
}
