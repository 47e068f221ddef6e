/*
 * Updates a program from the command line: it reads the app and list arguments, stops each process
 * named after the app's file without its extension, and passes both arguments to UpdateService.
 * The main thread then waits on an event that only the OnDownloadCompleted callback sets, while
 * the progress callbacks write to the console. Exit code 0 means the update completed and the
 * program was started again; a missing argument or a failed update gives 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SysAutoUpdater.Logic;

namespace SysAutoUpdater
{
    static class Program
    {
        /// <summary>
        /// SysAutoUpdater.exe app="&lt;path of the program&gt;" list="&lt;url of the update list&gt;"
        /// </summary>
        static int Main(string[] args)
        {
            string appPath = GetArgument(args, "app");
            string listPath = GetArgument(args, "list");
            if (string.IsNullOrEmpty(appPath) || string.IsNullOrEmpty(listPath))
            {
                Console.WriteLine("用法：SysAutoUpdater.exe app=\"程序路径\" list=\"更新列表地址\"");
                return 1;
            }

            // The program's files can only be replaced once it has stopped.
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appPath)))
            {
                // Kill returns before the process has ended, so WaitForExit follows it; until then
                // the program's files may still be in use.
                process.Kill();
                process.WaitForExit();
            }

            bool isCompleted = false;
            var completedEvent = new ManualResetEvent(false);
            var updateService = new UpdateService(appPath, listPath)
            {
                OnTotalFileDownloadChanged = (count, total) => Console.WriteLine($"总进度：{count}/{total}"),
                OnCurrentFileDownloadChanged = (fileName, value, total) => Console.WriteLine($"{fileName}：{value}/{total}"),
                OnDownloadCompleted = (app, completed, error) =>
                {
                    isCompleted = completed;
                    if (!completed)
                    {
                        Console.WriteLine("更新失败：" + error);
                    }
                    // Set comes after isCompleted is written, so the main thread reads the final
                    // value once WaitOne returns.
                    completedEvent.Set();
                }
            };
            updateService.Update2();
            completedEvent.WaitOne();

            if (!isCompleted)
            {
                return 1;
            }
            Console.WriteLine("更新完成");
            Process.Start(appPath);
            return 0;
        }

        private static string GetArgument(string[] args, string name)
        {
            // The name matches regardless of case, and the first match wins: APP="a b.exe" gives a
            // b.exe once the surrounding quotes are trimmed.
            string prefix = name + "=";
            return args.Where(arg => arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Select(arg => arg.Substring(prefix.Length).Trim('"'))
                .FirstOrDefault();
        }
    }
}
