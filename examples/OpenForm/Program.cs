using System;
using System.Windows.Forms;
using BelmeDex;
using BelmeDex.Forms;

namespace OpenForm
{
    /// <summary>
    /// Opens one of BelmeDex's developer windows, which nothing in BelmeDex opens:
    /// mono OpenForm.exe FrmTemplateDesign | frmTest
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // As in BelmeDex, an error in a window's handler is written out and the window stays.
            Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
            switch (args.Length > 0 ? args[0] : "")
            {
                case nameof(FrmTemplateDesign):
                    Application.Run(new FrmTemplateDesign());
                    break;
                case nameof(frmTest):
                    Application.Run(new frmTest());
                    break;
                default:
                    Console.WriteLine("用法：OpenForm.exe FrmTemplateDesign | frmTest");
                    break;
            }
        }
    }
}
