using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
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
