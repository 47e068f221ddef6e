// Stand-in for DSkin's DirectUI controls, the JSFunction attribute and the miniblink interop class.
// DuiMiniBlink stands in for the miniblink renderer, which is not rebuilt: it finds the page among the
// registered resource assemblies, counts it as loaded and draws a blank page.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DSkin.DirectUI
{
    public abstract class DuiBaseControl : IDisposable
    {
        public bool Visible { get; set; } = true;
        public bool AutoSize { get; set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
        public Point Location { get; set; }
        public string Name { get; set; }
        public Size Size { get; set; }
        public string Text { get; set; }
        public DockStyle Dock { get; set; }

        public abstract void Paint(Graphics g, Rectangle bounds);

        public virtual void Dispose()
        {
        }
    }

    public class DuiPictureBox : DuiBaseControl
    {
        public Image Image { get; set; }
        public Image[] Images { get; set; }
        public PictureBoxSizeMode SizeMode { get; set; }

        public override void Paint(Graphics g, Rectangle bounds)
        {
            if (Image != null)
            {
                g.DrawImage(Image, bounds);
            }
        }
    }

    public class DuiLabel : DuiBaseControl
    {
        public bool DesignModeCanResize { get; set; }
        public int EffectValue { get; set; }
        public TextRenderingHint TextRenderMode { get; set; }

        public override void Paint(Graphics g, Rectangle bounds)
        {
            g.TextRenderingHint = TextRenderMode;
            using (var brush = new SolidBrush(ForeColor))
            {
                g.DrawString(Text, Font ?? Control.DefaultFont, brush, bounds.Location);
            }
        }
    }

    public class DuiMiniBlink : DuiBaseControl
    {
        private string _url;

        public bool CookieEnabled { get; set; }
        public object GlobalObject { get; set; }
        public IntPtr MiniBlinkHandle { get; private set; }

        public event EventHandler LoadingFinish;

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                // res://<name>/<path> names the manifest resource "<name>.<path with / as .>".
                string[] parts = value.Substring("res://".Length).Split(new[] { '/' }, 2);
                Assembly assembly;
                if (!MiniblinkPInvoke.ResourceAssemblys.TryGetValue(parts[0], out assembly)
                    || assembly.GetManifestResourceInfo(parts[0] + "." + parts[1].Replace('/', '.')) == null)
                {
                    Console.WriteLine("DuiMiniBlink: page not found: " + value);
                    return;
                }
                MiniBlinkHandle = new IntPtr(1);
                // Raised after the caller has attached its handler, on the caller's (UI) thread.
                SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
                context.Post(state => LoadingFinish?.Invoke(this, EventArgs.Empty), null);
            }
        }

        public void InvokeJS(string js)
        {
            Console.WriteLine("DuiMiniBlink.InvokeJS: " + js);
        }

        public override void Paint(Graphics g, Rectangle bounds)
        {
            g.FillRectangle(Brushes.White, bounds);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class JSFunctionAttribute : Attribute
    {
    }

    public static class MiniblinkPInvoke
    {
        public static Dictionary<string, Assembly> ResourceAssemblys { get; } = new Dictionary<string, Assembly>();

        public static void wkeSetDebugConfig(IntPtr webView, string debugString, IntPtr param)
        {
        }
    }
}
