/*
 * Runs the print component's window, a borderless skinned form that shows a loading picture until
 * a local web page has loaded into the static DuiMiniBlink browser, whose script calls back
 * through a JsFunctions instance. The constructor loads the cache, builds the controls and tray
 * menu, starts the socket server, and starts a timer that loads the page once the window handle
 * exists. Other code reaches the page through the static Instance and Blink and the ExecuteJs and
 * ShowMessageInJs methods. Closing the window normally only sends it to the tray; real teardown
 * happens in FrmMainWeb_FormClosing once the exit flag is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DSkin.DirectUI;
using DSkin.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using System.Threading;
using BelmeDex.Common;
using DSkin;
using BelmeDex.PrintUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing.Printing;
using BelmeDex.Models;
using System.Timers;
using SuperSocket.ClientEngine;
using WebSocket4Net;

namespace BelmeDex
{
    public partial class FrmMainWeb : DSkinForm
    {
        /// <summary>
        /// 窗口实例
        /// </summary>
        private static FrmMainWeb _instance;

        /// <summary>
        /// 窗体标题
        /// </summary>
        private string _text = "打印组件";

        /// <summary>
        /// 背景组件
        /// </summary>
        private static DuiMiniBlink _blink = new DuiMiniBlink();

        /// <summary>
        /// 共享内存
        /// </summary>
        public static MemoryMappedFile SharedMemory;

        /// <summary>
        /// 是否允许退出程序
        /// </summary>
        private bool _allowExitApp = false;


        #region 不规则窗体移动相关
        /// <summary>
        /// Drag state: originX/originY hold the form's location when the press began, and
        /// mouseX/mouseY hold the cursor's screen position at that moment (form location plus
        /// client point).
        /// </summary>
        bool isDragging = false;
        int originX = 0;
        int originY = 0;
        int mouseX = 0;
        int mouseY = 0;
        #endregion
       
        /// <summary>
        /// 系统托盘
        /// </summary>
        NotifyIcon _appNotifyIcon = null;

        #region 属性
        /// <summary>
        /// 设置为True允许退出应用,设置为False不允许退出应用
        /// </summary>
        public bool AllowExitApp
        {
            set { this._allowExitApp = value; }
        }

        /// <summary>
        /// 背景组件
        /// </summary>
        public static DuiMiniBlink Blink
        {
            get {
                // If the browser was set to null through the setter, a fresh one is created and
                // kept on the next read.
                return _blink = _blink ?? new DuiMiniBlink();
            }
            set {
                _blink = value;
            }
        }
        /// <summary>
        /// 窗口实例
        /// </summary>
        public static FrmMainWeb Instance => _instance;
        #endregion

        public FrmMainWeb(bool isAutoStart = false)
        {
            {
                // Set before anything else so that JsFunctions and other callers using Instance
                // reach this window from the start.
                _instance = this;

                // 加载本地缓存到内存
                CacheUtil.LoadDataSetFromLocal();

                InitializeComponent();

                ShowAppNotifyIcon();

                new SystemTimer().Start();

                // 绑定移动事件
                this.dSkinBaseControl1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.windowMove_MouseDown);
                this.dSkinBaseControl1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.windowMove_MouseMove);
                this.dSkinBaseControl1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.windowMove_MouseUp);

                this.dSkinBaseControl1.MouseDoubleClick += DSkinBaseControl1_MouseDoubleClick;

                // Every public method of JsFunctions marked with JSFunctionAttribute becomes
                // callable from the page's script through this global object.
                Blink.CookieEnabled = true;
                Blink.GlobalObject = new JsFunctions();
                this.dSkinBaseControl1.DUIControls.Add(Blink);

                // The page is loaded on a delay rather than here, because Invoke needs a window
                // handle and the handle does not exist yet while the constructor runs.
                System.Timers.Timer timer = new System.Timers.Timer(1300);
                timer.Elapsed += delegate (object sender, ElapsedEventArgs args)
                {
                    // Elapsed runs on a pool thread and the timer repeats every 1300 ms, so it
                    // keeps firing until the handle exists; then LoadPage is run on the UI thread
                    // and the timer is stopped.
                    if (this.IsHandleCreated)
                    {
                        this.Invoke(new Action(LoadPage));
                        timer.Stop();
                        timer.Dispose();
                    }
                };
                timer.Start();
            }

            // 启动socket服务
            SocketHelper.ServerStart(CSharePrimaryAbility.GetAppId());

            CSharePrimaryAbility.DeleteExpireData();

            // When started automatically, the window starts minimized with no taskbar entry,
            // leaving only the tray icon visible.
            if (isAutoStart)
            {
                HideForm();
            }
        }

        /// <summary>
        /// 右下角图标
        /// </summary>
        private void ShowAppNotifyIcon()
        {
            // The taskbar entry comes back whenever the window leaves the minimized state. The
            // tray's "show" item is enabled only while the window is minimized.
            SizeChanged += (sender, args) =>
            {
                if (WindowState != FormWindowState.Minimized)
                {
                    ShowInTaskbar = true;
                }
                this.tsmiShowForm.Enabled = WindowState == FormWindowState.Minimized;
            };
            // 桌面右下角
            _appNotifyIcon = new NotifyIcon()
            {
                Text = string.Format("{0}\r\n提示：双击图标可以显示界面", _text),
                Icon = this.Icon,
            };
            // Only a left double-click brings the window back; it is restored to Normal only if it
            // was minimized.
            _appNotifyIcon.MouseDoubleClick += (sender, e) =>
            {
                // 判断是否为鼠标左键
                if (e.Button != MouseButtons.Left)
                    return;

                // 主窗体显示
                Show();
                // 判断是否已是最小化状态
                if (WindowState == FormWindowState.Minimized)
                {
                    WindowState = FormWindowState.Normal;
                    Activate();
                }
            };
            // 添加右键菜单
            _appNotifyIcon.ContextMenuStrip = contextMenuStripIcon;
            _appNotifyIcon.Visible = true;

            // 显示界面
            this.tsmiShowForm.Click += (sender, args) =>
            {
                Show();
                this.WindowState = FormWindowState.Normal;
            };
            // 退出应用
            this.tsmiExitApp.Click += (sender, args) =>
            {
                // The flag must be set before Close, otherwise FrmMainWeb_FormClosing cancels the
                // close and just minimizes.
                _allowExitApp = true;
                this.Close();
            };
        }

        /// <summary>
        /// 隐藏窗体
        /// </summary>
        public void HideForm()
        {
            // Sends the window to the tray: it is minimized and dropped from the taskbar, but the
            // form and browser keep running.
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// 加载页面
        /// </summary>
        private void LoadPage()
        {
            Blink.Url = @"res://BelmeDex/WebResources/index.html";
            // When the page finishes loading, the loading picture is replaced by the page, and the
            // border and shadow are turned on, and the taskbar entry unless HideForm sent the
            // window to the tray.
            Blink.LoadingFinish += (sender, args) =>
            {
                this.Text = _text;
                this.ShowShadow = true;
                this.ShowInTaskbar = this.WindowState != FormWindowState.Minimized;
                this.dSkinBaseControl1.BackColor = Color.White;
                this.FormBorderStyle = FormBorderStyle.Sizable;
                this.dSkinBaseControlBg.Visible = false;

                // The update check runs only after the page is ready, so that the page can be told
                // about a new version through its script.
                CSharePrimaryAbility.CheckSystemUpdate();
                if(AppContext.IsNewVersion)
                {
                    ExecuteJs("webApi.update_new_version()");
                }
            };
            Blink.Dock = DockStyle.Fill;
        }

        private void DSkinBaseControl1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only double-clicks within the top 36 pixels toggle maximize; lower clicks are
            // ignored.
            if (e.Y > 36)
            {
                return;
            }
            if (this.WindowState == FormWindowState.Normal)
            {
                this.WindowState = FormWindowState.Maximized;
            }
            else
            {
                this.WindowState = FormWindowState.Normal;
            }

            // Tells the page the new state, for example webApi.update_is_maximized_form(true)
            // after maximizing.
            ExecuteJs(string.Format(@"webApi.update_is_maximized_form({0})", this.WindowState == FormWindowState.Maximized ? "true" : "false"));
        }

        #region 【窗口移动】

        private void windowMove_MouseDown(object sender, MouseEventArgs e)
        {
            // Presses in the area left of x = 80 and below y = 14 never start a drag.
            if (e.X < 80 && e.Y > 14)
            {
                return;
            }
            //左键按下时，标志位true
            if (e.Button == MouseButtons.Left)
            {
                // Dragging starts only for a left press within the top 36 pixels of the client
                // area.
                if (e.Y < 36)
                {
                    isDragging = true;
                    originX = this.Location.X;
                    originY = this.Location.Y;
                    mouseX = originX + e.X;
                    mouseY = originY + e.Y;
                }
            }
        }

        private void windowMove_MouseMove(object sender, MouseEventArgs e)
        {
            //当标志位为true的时候执行窗体的移动
            if (isDragging)
            {
                // x and y are how far the cursor has moved on screen since the press. Example: the
                // form is at (100,50) and the press is at client (200,20), so mouseX = 300 and
                // mouseY = 70; with the cursor at client (210,25) and the form still at (100,50),
                // x = 10 and y = 5, and the form moves to (110,55).
                int x = e.X + this.Location.X - mouseX;
                int y = e.Y + this.Location.Y - mouseY;

                int dx = originX + x;
                int dy = originY + y;

                this.Location = new Point(dx, dy);
            }
        }

        private void windowMove_MouseUp(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                //当鼠标放开时，标志位false说明窗口不移动了
                isDragging = false;
            }
        }
        #endregion

        /// <summary>
        /// 执行JS
        /// </summary>
        /// <param name="js"></param>
        public void ExecuteJs(string js)
        {
            try
            {
                // Scripts are sent only once the browser has a handle; before that the call does
                // nothing.
                if ((int)Blink.MiniBlinkHandle > 0)
                {
                    // Invoke marshals the call to the UI thread, so this can be called from any
                    // thread; the caller waits until the script has run.
                    this.Invoke(new Action(() =>
                    {
                        FrmMainWeb.Blink.InvokeJS(js);
                    }));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged together with the script text and not passed back to the
                // caller.
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "ExecuteJs:" + js);
            }
        }

        /// <summary>
        /// 在JS中显示信息
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public void ShowMessageInJs(string msg, string type = "warning")
        {
            // JsonConvert.ToString turns each value into a quoted, escaped script string, and the
            // doubled braces stay as literal braces in string.Format. Example: msg "x" gives
            // webApi_message({showClose: true,message: "x",type: "warning"}).
            msg = string.Format(@"webApi_message({{showClose: true,message: {0},type: {1}}})", JsonConvert.ToString(msg), JsonConvert.ToString(type));
            ExecuteJs(msg);
        }

        private void FrmMainWeb_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Without the exit flag, closing only hides the window to the tray. The exit menu and
            // AllowExitApp are the only ways to set the flag; logging off or shutting Windows down
            // closes the window without it.
            if (!this._allowExitApp && e.CloseReason != CloseReason.WindowsShutDown)
            {
                e.Cancel = true;
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
                return;
            }

            // Teardown order: hide the tray icon, save the cache to disk, stop the socket service,
            // then dispose the tray icon, the browser and the form.
            _appNotifyIcon.Visible = false;
            CacheUtil.SaveDataSetToLocal();

            // 停止webSocket
            SocketHelper.Dispose();

            // 停止托盘图标
            _appNotifyIcon.Dispose();

            // 退出部分事件
            Blink.Dispose();

            this.Dispose();
        }

        /// <summary>
        /// 创建句柄
        /// </summary>
        /// <param name="e"></param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            IntPtr ptr = this.Handle;

            try
            {
                // Writes the new window handle into SharedMemory; any exception from the write is
                // discarded and handle creation goes on.
                lock (this)
                {
                    SharedMemory.WriteHandle(ptr);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 显示调试控制台
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, EventArgs e)
        {
            // Opens the browser's developer tools using inspector.html under the program's
            // front_end folder; if that file is missing, nothing happens.
            string localPath = Application.StartupPath + "\\front_end\\inspector.html";
            if (!File.Exists(localPath))
            {
                return;
            }

            // 获得字符串的字节数组
            byte[] pathBytes = Encoding.Convert(
                                Encoding.Default,
                                Encoding.UTF8,
                                Encoding.Default.GetBytes(localPath));

            // 先Alloc出本机内存
            IntPtr unManagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(pathBytes.Length + 1);

            // 然后将byte[]数组拷贝到ptrByte里 
            System.Runtime.InteropServices.Marshal.Copy(pathBytes, 0, unManagedPointer, pathBytes.Length);
            // 最后添加上末尾的结束符 
            System.Runtime.InteropServices.Marshal.WriteByte(unManagedPointer, pathBytes.Length, 0);

            // The path goes to the native call as a null-terminated UTF-8 buffer, converted from
            // the system default encoding; the buffer is freed right after the call returns.
            MiniblinkPInvoke.wkeSetDebugConfig(Blink.MiniBlinkHandle, "showDevTools", unManagedPointer);
            // 释放内存
            System.Runtime.InteropServices.Marshal.FreeHGlobal(unManagedPointer);
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }
    }
}
