/*
 * Keeps print template definitions available: a background thread fetches the list from the
 * request API into AppContext.TemplateInfoList and mirrors each entry as a JSON file under the
 * Templates folder beside the startup path. Lookups by id use the in-memory list once it is set
 * and fall back to those files otherwise. Every file path goes through GetTemplateFilePath, which
 * rejects ids resolving outside that folder. Errors are logged and turned into null results or
 * skipped entries rather than thrown.
 */
using BelmeDex.Models;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;

namespace BelmeDex.Common
{
    public class PrintTemplateUtil
    {
        private static RequestApi _requestApi = new RequestApi();

        public static void QueryTemplateList()
        {
            // Runs on a background thread, so the caller returns at once and cannot wait for the
            // result, and the thread does not keep the process alive.
            var thread = new Thread(() =>
            {
                try
                {
                    
                    var templates = _requestApi.GetTemplates("");
                    // A null result leaves any earlier list and the local files untouched.
                    if (templates != null)
                    {
                        AppContext.TemplateInfoList = templates;
                        UpdateLocalTemplates();
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogInstance.Write(ex, LogMessageType.Error, "GetTemplateList");
                }



            })
            { IsBackground = true, Name = "getTemplateList" };
            thread.Start();
        }

        public static TemplateInfo GetTemplateById(string templateId)
        {
            try
            {
                // Once the list is set it is the only source: an id missing from it yields null
                // even if a matching file exists.
                if (AppContext.TemplateInfoList != null)
                {
                    return AppContext.TemplateInfoList.Find(t => t.id == templateId);
                }
                else
                {
                    var templateFilePath = GetTemplateFilePath(templateId);
                    if (templateFilePath == null || !System.IO.File.Exists(templateFilePath))
                        return null;

                    var content = File.ReadAllText(templateFilePath);
                    var templateInfo = JsonConvert.DeserializeObject<TemplateInfo>(content);

                    return templateInfo;
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "GetTemplateById");
            }

            return null;

        }

        private static string GetTemplateFilePath(string templateId)
        {
            var baseDir = Path.GetFullPath(Path.Combine(System.Windows.Forms.Application.StartupPath, "Templates"));
            // GetFullPath collapses segments such as "..", so an id like "..\x" resolves outside
            // baseDir and fails the prefix check below.
            var fullPath = Path.GetFullPath(Path.Combine(baseDir, templateId));
            var prefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;
            return fullPath;
        }

        public static string GetTemplateType(TemplateInfo info)
        {
            // Maps noType "20" to "210"; "10" and every other value give "136".
            switch (info.noType)
            {
                case "10":
                    return "136";
                case "20":
                    return "210";
                default:
                    return "136";
            }
        }

        /// <summary>
        /// 更新本机模板文件
        /// </summary>
        public static void UpdateLocalTemplates()
        {
            if (AppContext.TemplateInfoList == null || AppContext.TemplateInfoList.Count < 1)
                return;

            foreach (var info in AppContext.TemplateInfoList)
            {
                try
                {
                    var templateFilePath = GetTemplateFilePath(info.id);
                    if (templateFilePath == null)
                        continue;
                    // A file is written when it is missing or when its stored text differs from
                    // the fetched text; changes to other fields alone do not rewrite it.
                    if (!System.IO.File.Exists(templateFilePath))
                    {
                        FileUtil.CreateDirectory(templateFilePath);
                        File.WriteAllText(templateFilePath, JsonConvert.SerializeObject(info));
                    }
                    else
                    {
                        var content = File.ReadAllText(templateFilePath);
                        var templateInfo = JsonConvert.DeserializeObject<TemplateInfo>(content);

                        if (templateInfo.text != info.text)
                        {
                            File.WriteAllText(templateFilePath, JsonConvert.SerializeObject(info));
                        }

                    }
                }
                catch (Exception ex)
                {
                    // A failure on one template is logged and the loop goes on to the next one.
                    LogHelper.LogInstance.Write(ex, LogMessageType.Error, "UpdateLocalTemplates");
                }
            }

        }

    }
}
