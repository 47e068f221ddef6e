/*
 * Compares an update list fetched from the server with the files in the updater's own base
 * directory, using MD5 hashes. It downloads missing or changed files one at a time into a
 * TempDownLoad folder, then moves them into place only if every needed file arrived. Update checks
 * the install folder, deletes stale temp copies and queues ProcDownload on the thread pool.
 * Update2 queues DownLoadFiles, which keeps temp copies whose hash already matches, so an
 * interrupted run resumes. The three callback properties are invoked directly and must be assigned
 * first, and OnDownloadCompleted reports the main app path, the success flag and the error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using System.Linq;
using System.Security.AccessControl;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Security.Principal;

namespace SysAutoUpdater.Logic
{
    /// <summary>
    /// 更新服务类
    /// </summary>
    public class UpdateService
    {
        /// <summary>
        /// 文件下载总进度变更事件
        /// </summary>
        public Action<int, int> OnTotalFileDownloadChanged { get; set; }
        /// <summary>
        /// 当前文件下载进度变更事件
        /// </summary>
        public Action<string, int, int> OnCurrentFileDownloadChanged { get; set; }
        /// <summary>
        /// 下载完成事件
        /// </summary>
        public Action<string, bool, string> OnDownloadCompleted { get; set; }

        /// <summary>
        /// Not read for any work here; it is only handed back through OnDownloadCompleted so the
        /// caller knows which program to start.
        /// </summary>
        private readonly string _mainAppPath;
        /// <summary>
        /// Opened with WebClient.OpenRead in GetServerUpdateFiles, so it can be any URI that
        /// WebClient can read.
        /// </summary>
        private readonly string _serverUpdateListPath;
        private readonly string _currentDirectory = null;
        private readonly string _tempDownloadDirectory = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="appPath">应用程序路径</param>
        /// <param name="listPath">更新列表路径</param>
        public UpdateService(string appPath, string listPath)
        {
            _mainAppPath = appPath;
            _serverUpdateListPath = listPath;

            // The updater's own folder is the install target: every RemoteFile.Path is resolved
            // relative to it, and list entries that escape it are dropped.
            _currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Downloads land here first and are moved into the base directory only after the whole
            // set succeeds, so a failed run leaves installed files as they were.
            _tempDownloadDirectory = Path.Combine(_currentDirectory, "TempDownLoad");
        }

        /// <summary>
        /// Returns entries whose local file is missing or whose hash differs. The md5 attribute is
        /// compared with a case-sensitive Equals against the uppercase hex from GetMD5HashFromFile,
        /// so the list must carry uppercase hashes or every file will look changed.
        /// </summary>
        private List<RemoteFile> GetNeedUpdateFiles()
        {
            var retFiles = new List<RemoteFile>();

            var remoteFiles = GetServerUpdateFiles(_serverUpdateListPath);
            foreach (var remoteFile in remoteFiles)
            {
                // A config.xml is installed as its config file, so that is the file to compare.
                var fileName = Regex.Replace(Path.Combine(_currentDirectory, remoteFile.Path, remoteFile.Name), "\\.config.xml$", ".config", RegexOptions.IgnoreCase);
                //不存在将此文件添加到列表
                if (!File.Exists(fileName))
                {
                    // A missing file needs no hash, and the continue avoids GetMD5HashFromFile,
                    // which would throw for a file that doesn't exist.
                    retFiles.Add(remoteFile);
                    continue;
                }

                //如果MD5不匹配，将此文件添加到列表
                if (!GetMD5HashFromFile(fileName).Equals(remoteFile.MD5Hash))
                {
                    retFiles.Add(remoteFile);
                }
            }

            return retFiles;
        }

        /// <summary>
        /// Splits the files to update into those still to fetch (returned) and those whose temp
        /// copy already matches (downLoadedFiles). needUpdateFilesCount keeps the full count, and
        /// DownLoadFiles compares the finished list with it. It also fires total progress as 0 of
        /// that count.
        /// </summary>
        private List<RemoteFile> GetNeedDownLoadFiles(out List<RemoteFile> downLoadedFiles, out int needUpdateFilesCount)
        {
            var files = GetNeedUpdateFiles();
            needUpdateFilesCount = files.Count;
            OnTotalFileDownloadChanged(0, needUpdateFilesCount);
            //判断已经从临时文件夹拷出
            var needDownLoadFiles = new List<RemoteFile>();
            foreach (var remoteFile in files)
            {
                var fileName = Path.Combine(_tempDownloadDirectory, remoteFile.Path, remoteFile.Name);
                if (File.Exists(fileName))
                {
                    if (!GetMD5HashFromFile(fileName).Equals(remoteFile.MD5Hash))
                    {
                        needDownLoadFiles.Add(remoteFile);
                        // A temp copy with the wrong hash is deleted and fetched again, so
                        // File.WriteAllBytes writes a fresh file.
                        DeleteFile(fileName);
                    }
                }
                else
                {
                    needDownLoadFiles.Add(remoteFile);
                }
            }

            //要创建临时下载文件的文件夹
            var paths = needDownLoadFiles
                .Select(f => Path.Combine(_tempDownloadDirectory, f.Path))
                .Distinct();
            //创建下载目录
            foreach (var path in paths.Where(dir => !Directory.Exists(dir)))
            {
                // File.WriteAllBytes does not create folders, so every temp subfolder must exist
                // before the downloads start.
                Directory.CreateDirectory(path);
            }

            // Except matches by reference, which works because both lists hold the same RemoteFile
            // objects taken from files.
            downLoadedFiles = files.Except(needDownLoadFiles).ToList();
            return needDownLoadFiles;
        }
        
        /// <summary>
        /// Worker for Update2 that runs on a pool thread. obj is the WaitCallback state and is not
        /// read.
        /// </summary>
        private void DownLoadFiles(object obj)
        {
            int needUpdateFilesCount;
            bool isCompleted = false;
            string errorString = string.Empty;

            List<RemoteFile> downLoadedFiles;
            var needDownLoadFiles = this.GetNeedDownLoadFiles(out downLoadedFiles, out needUpdateFilesCount);
            var updatedFileList = new List<RemoteFile>();

            // Starts signalled. It is Reset before each download and Set by that download's
            // completed handler, so WaitOne runs the downloads one after another.
            var evtDownload = new ManualResetEvent(true);

            // Temp copies that are already valid are shown at 100% and counted as done, so the
            // final count check includes them.
            foreach (var file in downLoadedFiles)
            {
                updatedFileList.Add(file);
                // A backslash is added only when Path is non-empty: Path "bin" with Name "a.dll"
                // shows "bin\a.dll", and an empty Path shows "a.dll".
                var fileFullName = string.IsNullOrEmpty(file.Path) ? "" : file.Path + '\\';
                OnCurrentFileDownloadChanged(fileFullName + file.Name, 100, 100);
                OnTotalFileDownloadChanged(updatedFileList.Count, needUpdateFilesCount);
            }

            try
            {
                foreach (var downLoadFile in needDownLoadFiles)
                {
                    using (var wc = new WebClient())
                    {
                        // Uses the system proxy and the current Windows user's credentials for
                        // both the proxy and the server.
                        wc.Proxy = WebProxy.GetDefaultProxy();
                        wc.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        wc.Credentials = CredentialCache.DefaultCredentials;
                        wc.Headers.Add("Pragma", "no-cache");

                        wc.DownloadProgressChanged += (sender, e) =>
                        {
                            try
                            {
                                var userFile = e.UserState as RemoteFile;
                                OnCurrentFileDownloadChanged(userFile.Path + userFile.Name, e.ProgressPercentage, 100);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine("Error:" + ex.Message);
                            }
                        };
                        wc.DownloadDataCompleted += (sender, e) =>
                        {
                            try
                            {
                                // e.Result throws when the download failed or was cancelled. The
                                // catch then records the message and the file is not added to
                                // updatedFileList, so the final count check fails and nothing is
                                // moved.
                                byte[] data = e.Result;
                                File.WriteAllBytes(Path.Combine(_tempDownloadDirectory, downLoadFile.Path, downLoadFile.Name), data);

                                var userFile = e.UserState as RemoteFile;
                                updatedFileList.Add(userFile);

                                //计算文件位置
                                var nextValue = needDownLoadFiles.IndexOf(userFile);
                                // After a file finishes, the next file is shown at 0%, or the last
                                // file at 100%. For three files, finishing index 1 shows index 2
                                // at 0, and finishing index 2 shows itself at 100.
                                var percent = 100;
                                //设置值 最后一个到100 其他到0
                                if (nextValue < needDownLoadFiles.Count - 1)
                                {
                                    percent = 0;
                                    userFile = needDownLoadFiles[nextValue + 1];
                                }
                                var fileFullName = string.IsNullOrEmpty(userFile.Path) ? "" : userFile.Path + '\\';
                                OnCurrentFileDownloadChanged(fileFullName + userFile.Name, percent, 100);
                                OnTotalFileDownloadChanged(updatedFileList.Count, needUpdateFilesCount);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine("Error:" + ex.Message);
                                errorString = (ex.InnerException ?? ex).Message;
                            }
                            // Set sits outside the try, so the waiting loop resumes even when
                            // saving the file failed.
                            evtDownload.Set();
                        };

                        evtDownload.Reset();
                        wc.DownloadDataAsync(new Uri(downLoadFile.DownloadUrl), downLoadFile);
                        evtDownload.WaitOne();
                    }
                    Thread.Sleep(500);
                }

                //下载完成
                if (updatedFileList.Count == needUpdateFilesCount)
                {
                    // With nothing to update the counts are 0 and 0, so the run still counts as
                    // completed and no move is attempted.
                    if (updatedFileList.Count > 0)
                    {
                        MoveAndReplaceDownloadFiles(updatedFileList);
                    }
                    isCompleted = true;
                }
            }
            catch (Exception ex)
            {
                // Takes the innermost exception. The reported text joins its message, stack trace
                // and source.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                errorString = ex.Message + ex.StackTrace + ex.Source;
            }

            OnDownloadCompleted(_mainAppPath, isCompleted, errorString);
        }

        /// <summary>
        /// 执行更新
        /// </summary>
        public void Update2()
        {
            // Returns at once, and the result arrives later through the callbacks on a pool
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(DownLoadFiles));
        }

        /// <summary>
        /// 执行更新（先弄到临时目录等文件下载完之后全都替换掉）
        /// </summary>
        public void Update()
        {
            // Every file in the list is judged against the install folder. Any temp copy of a
            // needed file is deleted so that it is always downloaded afresh. Missing install
            // folders are created at once, then ProcDownload is queued.
            var remoteFiles = GetServerUpdateFiles(_serverUpdateListPath);
            var needDownLoadFiles = new List<RemoteFile>();

            foreach (var remoteFile in remoteFiles)
            {
                //文件夹
                var dirName = Path.Combine(_currentDirectory, remoteFile.Path);
                var isNeedReDownload = false;

                //如果不存在此路径，文件本地不存在
                if (!Directory.Exists(dirName))
                {
                    // If the folder is missing the file cannot exist, so the hash check is skipped
                    // and the folder is created now.
                    Directory.CreateDirectory(dirName);
                    needDownLoadFiles.Add(remoteFile);
                    isNeedReDownload = true;
                }
                else
                {
                    // dirName is reused as the file path. A name such as "App.exe.config.xml" is
                    // checked as "App.exe.config", the name it gets on install.
                    dirName = Regex.Replace(Path.Combine(dirName, remoteFile.Name), "\\.config.xml$", ".config", RegexOptions.IgnoreCase);

                    //如果这个文件存在
                    if (File.Exists(dirName))
                    {
                        //如果文件MD5不一样
                        if (!GetMD5HashFromFile(dirName).Equals(remoteFile.MD5Hash))
                        {
                            // The installed file's attributes are reset to Normal so
                            // MoveAndReplaceDownloadFiles can delete it later.
                            needDownLoadFiles.Add(remoteFile);
                            //设置属性为正常
                            SetAttributes(dirName);

                            isNeedReDownload = true;
                        }
                    }
                    else
                    {
                        needDownLoadFiles.Add(remoteFile);
                        isNeedReDownload = true;
                    }
                }

                if (isNeedReDownload)
                {
                    var tempDir = Path.Combine(_tempDownloadDirectory, remoteFile.Path);
                    // Creates the temp subfolder if it is missing, or deletes an old copy, so the
                    // download step always writes a fresh file.
                    ClearTempDownLoadDirectory(tempDir, remoteFile.Name);
                }
            }

            OnTotalFileDownloadChanged(0, needDownLoadFiles.Count);
            // The list is handed to ProcDownload, which removes items from it as it goes, so
            // Update must not use it after this point.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcDownload), needDownLoadFiles);
        }

        private void ProcDownload(object obj)
        {
            Thread.Sleep(1000);
            var files = obj as List<RemoteFile>;
            var updatedFileList = new List<RemoteFile>();
            // The count is taken before the loop because files shrinks by one with each download.
            int needDownloadCount = files.Count;

            //是否要重启（当更新自动更新程序时，需要重启）
            bool selfUpdate = false;
            var evtDownload = new ManualResetEvent(true);

            bool isCompleted = false;
            string errorString = string.Empty;
            try
            {
                //当文件全部下载后，当前类才结束（无论是否成功更新）
                while (files.Count > 0)
                {
                    // Always handles the head of the list. The removal after WaitOne moves the
                    // loop forward.
                    var downLoadFile = files[0];
                    if (downLoadFile.NeedRestart)
                    {
                        selfUpdate = true;
                    }
                    using (var wc = new WebClient())
                    {
                        wc.Proxy = WebProxy.GetDefaultProxy();
                        wc.Proxy.Credentials = CredentialCache.DefaultCredentials;
                        wc.Credentials = CredentialCache.DefaultCredentials;
                        wc.Headers.Add("Pragma", "no-cache");

                        wc.DownloadProgressChanged += (sender, e) =>
                        {
                            try
                            {
                                var userFile = e.UserState as RemoteFile;
                                OnCurrentFileDownloadChanged(userFile.Path + userFile.Name, e.ProgressPercentage, 100);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine("Error:" + ex.Message);
                            }
                        };

                        wc.DownloadDataCompleted += (sender, e) =>
                        {
                            try
                            {
                                // A failed download throws here, leaving updatedFileList short of
                                // needDownloadCount, so the final check blocks the move.
                                byte[] data = e.Result;
                                File.WriteAllBytes(Path.Combine(_tempDownloadDirectory, downLoadFile.Path, downLoadFile.Name), data);
                                var userFile = e.UserState as RemoteFile;
                                updatedFileList.Add(userFile);

                                var fileFullName = string.IsNullOrEmpty(userFile.Path) ? "" : userFile.Path + '\\';
                                OnCurrentFileDownloadChanged(fileFullName + userFile.Name, 100, 100);
                                OnTotalFileDownloadChanged(updatedFileList.Count, needDownloadCount);
                            }
                            catch (Exception ex)
                            {
                                Debug.WriteLine("Error:" + ex.Message);
                                errorString = (ex.InnerException ?? ex).Message;
                            }
                            // Set is outside the try so WaitOne returns whether the save worked or
                            // not.
                            evtDownload.Set();
                        };

                        evtDownload.Reset();

                        wc.DownloadDataAsync(new Uri(downLoadFile.DownloadUrl), downLoadFile);
                        evtDownload.WaitOne();

                        if (files.Count > 0)
                        {
                            // Runs only after the completed handler has signalled, so the head
                            // item is finished, whether it succeeded or failed.
                            files.RemoveAt(0);
                        }
                    }
                    Thread.Sleep(500);
                }

                //下载完成
                if (updatedFileList.Count == needDownloadCount)
                {
                    if (updatedFileList.Count > 0)
                    {
                        // With zero files the counts match at 0 and the run is reported complete
                        // without moving anything.
                        MoveAndReplaceDownloadFiles(updatedFileList);
                    }
                    isCompleted = true;
                }
            }
            catch (Exception ex)
            {
                isCompleted = false;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                errorString = ex.Message + ex.StackTrace + ex.Source;
            }

            // Fires once at the end with the outcome and any error text.
            OnDownloadCompleted(_mainAppPath, isCompleted, errorString);

        }

        /// <summary>
        /// 下载远程文件，保存到本地（暂不使用，备选方案）
        /// </summary>
        [Obsolete("暂不使用，备选方案", true)]
        private void DownloadRemoteFile(RemoteFile remoteFile, string receivePath)
        {
            // Obsolete with error set to true, so any call to it is a compile error.
            byte[] data = null;
            //存储所有文件拆分为的字节数
            int totalBytes = 1024;
            //存储我们迄今所读取的字节数
            int bytesCached = 0;
            using (var wc = new WebClient())
            {
                Stream readStream = wc.OpenRead(remoteFile.DownloadUrl);
                //分配内存来存储新的字节
                data = new byte[readStream.Length];
                totalBytes = data.Length;
                var reader = new StreamReader(readStream);

                //读取文件的小块
                while (totalBytes > 0)
                {
                    // Reads at most 1024 bytes per pass into the buffer sized from the stream
                    // length: 2500 bytes arrive as 1024, 1024 and 452.
                    int chunk = readStream.Read(data, bytesCached, Math.Min(1024, totalBytes));
                    if (chunk == 0)
                    {
                        // A zero-byte read means the stream ended early. The loop stops and the
                        // rest of the buffer stays zero.
                        break;
                    }
                    bytesCached += chunk;
                    totalBytes -= chunk;
                }
                reader.Dispose();
                readStream.Dispose();
            }

            File.WriteAllBytes(receivePath, data);
        }

        /// <summary>
        /// 是否具有管理员运行权限
        /// </summary>
        /// <returns>true:具备管理员权限; false:不具备管理员权限</returns>
        public static bool IsAdministratorRole()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // Checks whether the current Windows identity belongs to the built-in Administrators
            // role.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// For each downloaded file: make sure the target folder exists, delete the existing
        /// target, then move the temp file in. For "App.exe.config.xml" the loop makes a second
        /// pass: it deletes App.exe.config.xml if present, switches the target to App.exe.config,
        /// deletes that, then moves the download in under the .config name.
        /// </summary>
        private void MoveAndReplaceDownloadFiles(List<RemoteFile> files)
        {
            foreach (var file in files)
            {
                var fileName = Path.Combine(_tempDownloadDirectory, file.Path, file.Name);
                var targetPath = Path.Combine(_currentDirectory, file.Path);
                if (!Directory.Exists(targetPath))
                {
                    //添加权限
                    CreateFullControlDirectory(targetPath);
                }

                targetPath = Path.Combine(targetPath, file.Name);
                int tryCount = 0;
                while (true)
                {
                    if (File.Exists(targetPath))
                    {
                        try
                        {
                            SetAttributes(targetPath);
                            Thread.Sleep(500);
                            File.Delete(targetPath);
                        }
                        catch (UnauthorizedAccessException e)
                        {
                            // On the first access error it grants rights on the file and retries.
                            // A second error is thrown again, ends the whole move and reaches the
                            // caller's catch, so files moved before it stay replaced.
                            if ((++tryCount) == 1)
                            {
                                AddSecurityControlToFile(targetPath);
                                continue;
                            }
                            throw e;
                        }
                    }
                    //如果是config.xml，需要转换为config文件
                    if (!targetPath.EndsWith(".config.xml", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                    targetPath = Regex.Replace(targetPath, "\\.config.xml$", ".config", RegexOptions.IgnoreCase);
                }
                // File.Move fails when the target exists, so the deletion loop above is required.
                File.Move(fileName, targetPath);
            }
        }

        /// <summary>
        /// 获取更新列表
        /// </summary>
        /// <param name="xmlUrl">更新列表URL</param>
        /// <returns>待下载文件路径列表</returns>
        private List<RemoteFile> GetServerUpdateFiles(string xmlUrl)
        {
            // Returns an empty list on any failure, so a list that can't be fetched or parsed
            // looks like "nothing to update".
            List<RemoteFile> needDownLoadFiles = new List<RemoteFile>();

            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Headers.Add("Pragma", "no-cache");

                    using (Stream stream = wc.OpenRead(xmlUrl))
                    {
                        if (stream == null)
                        {
                            return needDownLoadFiles;
                        }
                        XmlDocument document = new XmlDocument();
                        // With no resolver, external DTDs and entities are not fetched while the
                        // list loads.
                        document.XmlResolver = null;
                        document.Load(stream);

                        // Takes the first updateFiles element anywhere in the document, and each
                        // of its child nodes becomes a RemoteFile. A malformed entry throws and
                        // ends up in the catch below.
                        XmlNode node = document.SelectSingleNode("//updateFiles");
                        if (node == null)
                        {
                            return needDownLoadFiles;
                        }

                        needDownLoadFiles.AddRange(
                            node.ChildNodes.Cast<XmlNode>()
                                .Select(xmlNode => new RemoteFile(xmlNode))
                                .Where(remoteFile => IsInsideDirectory(_currentDirectory, remoteFile)
                                    && IsInsideDirectory(_tempDownloadDirectory, remoteFile))
                        );
                        stream.Dispose();
                        return needDownLoadFiles;
                    }
                }
            }
            catch (Exception)
            {
                return needDownLoadFiles;
            }
        }

        /// <summary>
        /// 判断远程文件的本地路径是否位于指定文件夹内
        /// </summary>
        private bool IsInsideDirectory(string baseDirectory, RemoteFile remoteFile)
        {
            try
            {
                // The trailing separator stops a sibling folder from passing: with base "C:\App",
                // the path "C:\AppOther\x" fails because it doesn't start with "C:\App\".
                var basePath = Path.GetFullPath(baseDirectory)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, remoteFile.Path, remoteFile.Name));
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any error while resolving the path, such as invalid characters, counts as
                // outside, so the entry is dropped.
                return false;
            }
        }

        /// <summary>
        /// 删除下载的文件，为了让其重新下载
        /// </summary>
        private void DeleteFile(string filePath)
        {
            // Used to clear a stale temp copy so the next download can write the file again.
            if (File.Exists(filePath))
            {
                //设置属性为正常
                SetAttributes(filePath);
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// 清理保存下载文件的临时文件夹
        /// </summary>
        /// <param name="path">要清除的文件夹</param>
        /// <param name="fileName">要清除的文件</param>
        private void ClearTempDownLoadDirectory(string path, string fileName)
        {
            //如果没有这个文件夹，则创建
            if (!Directory.Exists(path))
            {
                // A missing temp folder is created with the access rules set up in
                // CreateFullControlDirectory.
                CreateFullControlDirectory(path);
            }
            else
            {//如果有这个文件夹，则判断是否包含这个文件，包含则删除。如果不删除，就不下载，但是有可能下载方法已经认为下载成功了，但实际上本地居然没有这个文件
                var filePath = Path.Combine(path, fileName);
                if (File.Exists(filePath))
                {
                    //设置属性为正常
                    SetAttributes(filePath);
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// 获取文件MD5值
        /// </summary>
        /// <param name="fileName">文件绝对路径</param>
        /// <returns>MD5值</returns>
        private string GetMD5HashFromFile(string fileName)
        {
            // Returns the hash as 32 uppercase hex characters; "X2" pads each byte, so 0x0A
            // becomes "0A". Any failure, such as a locked file, is rethrown as a plain Exception
            // with a prefixed message, and the original exception type is lost.
            try
            {
                byte[] md5Bytes = null;
                using (FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    md5Bytes = md5.ComputeHash(file);
                    md5.Dispose();
                    file.Close();
                }

                StringBuilder sb = new StringBuilder();
                for (int index = 0; index < md5Bytes.Length; index++)
                {
                    sb.Append(md5Bytes[index].ToString("X2"));
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile Error:" + ex.Message);
            }

        }

        /// <summary>
        /// Normal clears ReadOnly, Hidden and System so a later delete is not refused. Any failure
        /// here is ignored.
        /// </summary>
        private void SetAttributes(string filePath)
        {
            try
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            catch { }
        }

        /// <summary>
        /// Builds a new access list whose rules pass down to all subfolders and files.
        /// </summary>
        private DirectoryInfo CreateFullControlDirectory(string dirPath)
        {
            var directorySecurity = new DirectorySecurity();
            var inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

            // Everyone and Users may read and run what the folder holds; only those with write
            // rights on the program folder may change it.
            var accessRuleEveryone = new FileSystemAccessRule("Everyone", FileSystemRights.ReadAndExecute,
                inheritance, PropagationFlags.None, AccessControlType.Allow);
            var accessRuleUsers = new FileSystemAccessRule("Users", FileSystemRights.ReadAndExecute,
                inheritance, PropagationFlags.None, AccessControlType.Allow);

            directorySecurity.AddAccessRule(accessRuleEveryone);
            directorySecurity.AddAccessRule(accessRuleUsers);

            try
            {
                // If creating the folder with this access list fails, it is created again with
                // inherited permissions, so the caller still gets the folder.
                return Directory.CreateDirectory(dirPath, directorySecurity);
            }
            catch
            {
                return Directory.CreateDirectory(dirPath);
            }
        }

        /// <summary>
        /// Adds FullControl for Everyone and Users to the file's current access list. Errors are
        /// ignored, so the caller's retry fails again if this didn't take.
        /// </summary>
        private void AddSecurityControlToFile(string filePath)
        {
            // Get a FileSecurity object that represents the 
            // current security settings.
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                FileSecurity fSecurity = fileInfo.GetAccessControl();

                // Add the FileSystemAccessRule to the security settings. 
                fSecurity.AddAccessRule(new FileSystemAccessRule("Everyone",
                    FileSystemRights.FullControl, AccessControlType.Allow));
                fSecurity.AddAccessRule(new FileSystemAccessRule("Users",
                    FileSystemRights.FullControl, AccessControlType.Allow));
                // Set the new access settings.
                fileInfo.SetAccessControl(fSecurity);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the folder's current access list, merges in inheritable FullControl rules for
        /// Everyone and Users, and writes it back. The reVal result is not checked, and errors are
        /// ignored.
        /// </summary>
        private void AddSecurityControlToFolder(string dirPath)
        {
            // Get a DirectorySecurity object that represents the 
            // current security settings.
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(dirPath);
                var directorySecurity = dInfo.GetAccessControl(AccessControlSections.All);

                var inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

                var accessRuleEveryone = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl,
                    inheritance, PropagationFlags.None, AccessControlType.Allow);
                var accessRuleUsers = new FileSystemAccessRule("Users", FileSystemRights.FullControl,
                    inheritance, PropagationFlags.None, AccessControlType.Allow);

                bool reVal = false;
                directorySecurity.ModifyAccessRule(AccessControlModification.Add, accessRuleEveryone, out reVal);
                directorySecurity.ModifyAccessRule(AccessControlModification.Add, accessRuleUsers, out reVal);

                dInfo.SetAccessControl(directorySecurity);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// 远程文件实体类
    /// </summary>
    public class RemoteFile
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 大小
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// 完整路径
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// 哈希值
        /// </summary>
        public string MD5Hash { get; private set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        public string DownloadUrl { get; private set; }

        /// <summary>
        /// 是否需要重启
        /// </summary>
        public bool NeedRestart { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="node">XML节点</param>
        public RemoteFile(XmlNode node)
        {
            // All six attributes are required. A missing one throws NullReferenceException, and a
            // bad size or needRestart value throws FormatException. bool.Parse accepts "true" or
            // "false" in any case.
            Name = node.Attributes["name"].Value;
            Size = long.Parse(node.Attributes["size"].Value);
            Path = node.Attributes["path"].Value;
            MD5Hash = node.Attributes["md5"].Value;
            DownloadUrl = node.Attributes["url"].Value;
            NeedRestart = bool.Parse(node.Attributes["needRestart"].Value);
        }
    }
}
