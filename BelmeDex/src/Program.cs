/*
 * Starts the desktop application: it checks that the dependency DLLs sit in the base directory,
 * installs process-wide exception logging, then uses a named mutex to allow one running instance.
 * A second launch reads the first instance's window handle from named shared memory and brings
 * that window forward; if no handle can be read, it kills another process with the same name and
 * carries on starting itself. The starting instance creates the shared memory, registers its
 * assembly as a resource source for the DSkin Miniblink layer and runs FrmMainWeb, passing whether
 * any command-line arguments were given.
 */
using BelmeDex.Common;
using BelmeDex.PrintUtils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BelmeDex
{
    static class Program
    {
        [DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);


        /// <summary>
        /// The Local\ prefix places the shared memory in the current session's namespace, so
        /// instances in other sessions do not see it.
        /// </summary>
        private static readonly string shareMemoryName = "Local\\sharedMemoryBelmeDexFrmMainWeb";

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Each name is looked up in the application's base directory, not the working
            // directory.
            string[] requiredFiles = new[] { "DSkin.dll", "mb.dll", "Newtonsoft.Json.dll", "GenCode128.dll", "LiteDB.dll", "WebSocket4Net.dll", "SuperSocket.ClientEngine.dll" };
            var missingFiles = requiredFiles.Where(name => !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name))).ToList();
            if (missingFiles.Any())
            {
                // Every missing file is listed, comma-separated, before the program exits without
                // creating any window.
                MessageBox.Show($"{string.Join(",", missingFiles)}已丢失，系统无法运行");
                return;
            }

            // Set before any window exists so exceptions on the UI thread go to
            // Application.ThreadException instead of the default error dialog.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            //注册全局异常
            RegisterHandleExceptionEvent();

            bool createdNew;
            // The mutex is named by ProductName. createdNew is false when another instance already
            // owns it. The using block holds the mutex for the whole Run loop.
            using (System.Threading.Mutex mutex = new System.Threading.Mutex(true, Application.ProductName, out createdNew))
            {
                if (!createdNew)
                {
                    // Zero means the handle could not be read; the failure is already logged
                    // there.
                    IntPtr existHandle = GetMainWindowHandleByMmf();
                    if (existHandle != IntPtr.Zero)
                    {
                        // A minimized window is restored with command 9; any other is shown as it is
                        // with command 5, so a maximized window stays maximized.
                        ShowWindow(existHandle, IsIconic(existHandle) ? 9 /* 还原 */ : 5 /* 显示 */);
                        SwitchToThisWindow(existHandle, true);
                        return;  //不创建新进程，只是前提现有进程
                    }

                    // 获取本进程
                    System.Diagnostics.Process thisProc = System.Diagnostics.Process.GetCurrentProcess();
                    // 获取进程名为ProcName的进程
                    List<System.Diagnostics.Process> list = System.Diagnostics.Process.GetProcessesByName(thisProc.ProcessName).ToList();
                    // 从进程数组中找出不是本AP的进程
                    System.Diagnostics.Process otherProc = list.Find(p => p.Id != thisProc.Id);
                    // Only the first other process with this name is killed; the current one then
                    // continues as the running instance.
                    if (otherProc != null)
                    {
                        // 杀死先前已启动的进程
                        otherProc.Kill();
                    }
                }

                // Created for both a first start and a start that killed an earlier process; its
                // handle object is kept on FrmMainWeb.SharedMemory.
                SetShareMemory();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                // Registers this assembly under its own name so the Miniblink layer can load
                // resources embedded in it.
                DSkin.DirectUI.MiniblinkPInvoke.ResourceAssemblys.Add(nameof(BelmeDex), System.Reflection.Assembly.GetExecutingAssembly());

                LogHelper.LogInstance.Write("程序已启动", LogMessageType.Information);
                // The flag is true whenever any command-line argument is passed, whatever its
                // value.
                Application.Run(new FrmMainWeb(args.Length > 0));
            }



        }

        /// <summary>
        /// 获取已经存在的实例窗体handle
        /// </summary>
        /// <returns></returns>
        private static IntPtr GetMainWindowHandleByMmf()
        {
            IntPtr handle;
            // Reading and creating lock on the same object, so within one process they do not run
            // at once.
            lock (typeof(FrmMainWeb))
            {
                try
                {
                    //从共享内存获取已存在的实例窗体handle
                    handle = MemoryMappedFile.ReadHandle(shareMemoryName);
                }
                catch (Exception exp)
                {
                    LogHelper.LogInstance.Write(exp, LogMessageType.Error, "MemoryMappedFile.ReadHandle");
                    // Any failure is treated as no running window, which sends Main to the
                    // process-kill path.
                    return IntPtr.Zero;
                }
            }
            return handle;
        }

        private static void SetShareMemory()
        {
            lock (typeof(FrmMainWeb))
            {
                try
                {
                    // 创建共享内存并存储当前窗体handle
                    FrmMainWeb.SharedMemory = MemoryMappedFile.CreateMMF(shareMemoryName,
                        MemoryMappedFile.FileAccess.ReadWrite, sizeof(Int64));
                }
                catch (Exception exp)
                {
                    // A failure is only logged; startup continues without the shared memory.
                    LogHelper.LogInstance.Write(exp, LogMessageType.Error, "MemoryMappedFile.CreateMMF");
                }
            }
        }


        /// <summary>
        /// 注册全局异常事件
        /// </summary>
        static void RegisterHandleExceptionEvent()
        {
            // Covers exceptions on the UI thread, on other threads and in tasks whose exceptions
            // are never observed; each handler only logs.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is not always an Exception, in which case null is logged.
            Exception currentException = e.ExceptionObject as Exception;
            LogHelper.LogInstance.Write(currentException, LogMessageType.Error, nameof(CurrentDomain_UnhandledException));
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception currentException = e.Exception;
            LogHelper.LogInstance.Write(currentException, LogMessageType.Error, nameof(Application_ThreadException));
        }
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            LogHelper.LogInstance.Write(e.Exception, LogMessageType.Error, nameof(TaskScheduler_UnobservedTaskException));
            // Marks the exception handled so the runtime does not escalate it after it has been
            // logged.
            e.SetObserved();
        }
    }
}
