using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelmeDex.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelmeDex.Tests
{
    /// <summary>
    /// The developer windows' main jobs through their own handlers.
    /// </summary>
    public class DeveloperWindowTests
    {
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void Handle(object form, string handler)
        {
            form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        [Fact]
        public void TemplateDesignPreviewsTheChosenTemplate()
        {
            // Made and driven on the main window's thread, as a program runs its windows: under
            // Mono a window of another thread waits for an X event that the main window's loop
            // may take first.
            FrmMainWeb.Instance.Invoke(new Action(() =>
            {
                using (var form = new FrmTemplateDesign())
                {
                    Handle(form, "FrmTemplateDesign_Load");
                    var templates = Field<ComboBox>(form, "cmbTemplates");
                    templates.SelectedItem = templates.Items.Cast<string>().Single(path => path.EndsWith("136.jsonc"));
                    Assert.Contains("\"barcode\"", Field<RichTextBox>(form, "richTextBox1").Text);

                    Handle(form, "btnPreview_Click");

                    var preview = (Bitmap)Field<PictureBox>(form, "pictureBox1").Image;
                    Assert.Equal(new Size(378, 514), preview.Size);
                    Assert.True(JobTests.CountDarkPixels(preview) > 1000);
                }
            }));
        }

        [Fact]
        public void TemplateDesignConvertsTheFieldNamesOfTheTemplates()
        {
            // The conversion works on the Templates folder two levels above the program's.
            string folder = Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "..", "Templates"));
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "convert.jsonc");
            File.WriteAllText(file, "${AddtionalServices2} ${AddtionalServices3}");
            int forms = Application.OpenForms.Count;

            // Its end is told in a message box, which waits on a thread of its own until it is closed.
            var thread = new Thread(() =>
            {
                using (var form = new FrmTemplateDesign())
                {
                    Handle(form, "btnConvertField_Click");
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            AppFixture.WaitFor(() => Application.OpenForms.Count > forms);
            Form message = Application.OpenForms[Application.OpenForms.Count - 1];
            message.Invoke(new Action(message.Close));
            Assert.True(thread.Join(10000));

            Assert.Equal("${additionalServices_second} ${additionalServices_third}", File.ReadAllText(file));
            File.Delete(file);
        }

        [Fact]
        public void TestWindowReplaysTheSavedJobIntoTheDatabaseAndPrinter()
        {
            int Printed() => JObject.Parse(new JsFunctions().net_getPrintTaskList("YD202612140002", 2, "", "", 10, 1)).Value<int>("dataCount");
            int before = Printed();

            using (var form = new frmTest())
            {
                Handle(form, "button1_Click");
            }

            Assert.Equal(before + 1, Printed());
        }
    }
}
