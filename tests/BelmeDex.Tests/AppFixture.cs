using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BelmeDex;
using BelmeDex.Common;
using DSkin.DirectUI;
using Xunit;

[assembly: AssemblyFixture(typeof(BelmeDex.Tests.AppFixture))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelmeDex.Tests
{
    /// <summary>
    /// Starts the main window as Program.Main does, on a UI thread of its own, with stubs/server
    /// and the PDF printer up, and records the scripts the program sends to the page.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        private readonly StringWriter _console = new StringWriter();
        private readonly TextWriter _writer;
        private readonly Thread _uiThread;

        public AppFixture()
        {
            _writer = TextWriter.Synchronized(_console);
            Console.SetOut(_writer);
            MiniblinkPInvoke.ResourceAssemblys.Add(nameof(BelmeDex), typeof(FrmMainWeb).Assembly);
            _uiThread = new Thread(() => Application.Run(new FrmMainWeb()));
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.Start();
            WaitFor(() => FrmMainWeb.Instance != null && FrmMainWeb.Instance.IsHandleCreated
                && (bool)FrmMainWeb.Instance.Invoke(new Func<bool>(() => FrmMainWeb.Instance.Text == "打印组件")));
            WaitFor(() => AppContext.TemplateInfoList != null && SocketHelper.GetWebSocketState());
        }

        /// <summary>
        /// The scripts run on the page since the last call.
        /// </summary>
        public string TakeScripts()
        {
            lock (_writer)
            {
                string text = _console.ToString();
                _console.GetStringBuilder().Clear();
                return text;
            }
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            FrmMainWeb.Instance.Invoke(new Action(() =>
            {
                FrmMainWeb.Instance.AllowExitApp = true;
                FrmMainWeb.Instance.Close();
            }));
            _uiThread.Join(10000);
        }
    }
}
