/*
 * Runs a designer window for label templates. At load it lists templates either from the server
 * (RequestApi) or from the Templates folder beside the executable, depending on
 * testServerTemplate; picking one copies its text into the editor. Preview and Print both pass the
 * editor text, the contents of mockData.json and a width code ("136" or "210", chosen from the
 * file name prefix) to PrintUtil. Because the editor text is used, unsaved edits are rendered. The
 * conversion button is separate: it rewrites every template file in a folder, renaming placeholder
 * fields through an ordered chain of case-insensitive regex replacements. Load must run before a
 * selection, because the server branch looks templates up in the list that Load fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using BelmeDex.Common;
using BelmeDex.PrintUtils;
using Newtonsoft.Json;
using BelmeDex.Models;
using System.IO;

namespace BelmeDex.Forms
{
    public partial class FrmTemplateDesign : Form
    {
        /// <summary>
        /// Chooses the template source for both Load and the selection handler. No shown code sets
        /// it to anything other than false, so the local folder branch is the one that runs.
        /// </summary>
        bool testServerTemplate = false;

        /// <summary>
        /// Filled only in server mode, and later searched by name when the selection changes.
        /// </summary>
        List<TemplateInfo> serverTemplateList =null;
        public FrmTemplateDesign()
        {
            InitializeComponent();
        }

        private void FrmTemplateDesign_Load(object sender, EventArgs e)
        {
            if (testServerTemplate)
            {
                serverTemplateList = new RequestApi().GetTemplates("");
                // Only names go into the combo box, so the selection handler has to map a name
                // back to its TemplateInfo.
                cmbTemplates.Items.AddRange(serverTemplateList.Select(r => r.name).ToArray());
            }
            else
            {
                string templateDir = Path.Combine(System.Windows.Forms.Application.StartupPath, "Templates");
                // Items are full file paths. The selection handler reads the item string back as a
                // path, and preview takes the file name from it.
                cmbTemplates.Items.AddRange(Directory.GetFiles(templateDir));
            }
           
        }

        private void cmbTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(testServerTemplate)
            {
                // List.Find returns the first template with a matching name, so with duplicate
                // names only the first one's text is ever shown.
                TemplateInfo template = serverTemplateList.Find(r=>r.name==cmbTemplates.SelectedItem.ToString());
                richTextBox1.Text = template.text;
            }
            else
            {
                string currentFilePath = cmbTemplates.SelectedItem.ToString();
                // Replaces the whole editor content with the file text, discarding any edits made
                // to the previous template.
                richTextBox1.Text = File.ReadAllText(currentFilePath);
            }
           
        }

        private void btnPreview_Click(object sender, EventArgs e)
        {
            bool is136 = false;
            // The width code stays "210" unless the selected item's file name starts with "136".
            // For example, "...\\Templates\\136_order.txt" gives "136". For a server name without
            // separators, Path.GetFileName returns the name unchanged.
            if(!string.IsNullOrWhiteSpace(cmbTemplates.SelectedItem.As<string>()))
            {
                is136 = Path.GetFileName(cmbTemplates.SelectedItem.ToString()).StartsWith("136");

            }
            Image image = PrintUtil.PrintPreview(richTextBox1.Text, MockDataJson(), is136 ? "136" : "210");
            // The previous preview image is disposed before it is replaced, so repeated previews
            // do not hold on to old bitmaps.
            pictureBox1.Image?.Dispose();
            pictureBox1.Image = image;
            // StretchImage fills the box without keeping the aspect ratio, so the preview can look
            // distorted compared with the printed label.
            pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        private string MockDataJson()
        {
            // The file is read again on every preview and print, so edits to mockData.json take
            // effect without a restart.
            string jsonPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "mockData.json");

            // Parsing and then re-serializing means invalid JSON throws here. The string returned
            // is the compact form, not the file's original formatting.
            JObject jsonObj = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(jsonPath));
            return JsonConvert.SerializeObject(jsonObj);
        }

        private string  MockTemplate()
        {
            // Returns a fixed array of two elements, one text and one image, each 100 by 30 at the
            // origin. The text field embeds ${printTime}.
            string template = "[{type:'text',x: 0,y: 0,field: '打印时间：${printTime}',align: 'middleCenter',width: 100,height: 30},\r\n                    {type:'image',x:0,y:0,field:'小件',width:100,height:30}\r\n                  ]";

            return template;
        }

        private void btnConvertField_Click(object sender, EventArgs e)
        {
            // Loads the same mock data used for preview; its top-level keys decide the canonical
            // spelling of matching placeholders.
            String jsonPath = Path.Combine(Application.StartupPath, "mockData.json");

            JObject jsonObj =  JsonConvert.DeserializeObject<JObject>(File.ReadAllText(jsonPath));
            string templateDir = Application.StartupPath;
            // Goes two directory levels above the startup folder, so this rewrites a different
            // Templates folder from the one Load lists.
            templateDir =new DirectoryInfo(templateDir).Parent.Parent.FullName;
            templateDir = Path.Combine(templateDir, "Templates");
            // Each file is rewritten in place as soon as it is processed. An exception part-way
            // leaves the earlier files already converted.
            foreach (string currentFilePath in Directory.GetFiles(templateDir))
            {
                string tplText = File.ReadAllText(currentFilePath);
                foreach (KeyValuePair<string, JToken> kv in jsonObj)
                {
                    // The pattern is replaced with itself but matched ignoring case, so this only
                    // fixes casing. For example, with key "ydCode", "{YDCODE}" becomes "{ydCode}".
                    // In .NET, braces that do not form a quantifier match literally.
                    string pattern = "{" + kv.Key + "}";
                    tplText = Regex.Replace(tplText, pattern , pattern, RegexOptions.IgnoreCase);
                }
                tplText = Regex.Replace(tplText, "{ydCode}", "{ydCode}", RegexOptions.IgnoreCase);
                // The closing brace in each pattern stops prefix collisions, so
                // "{AddtionalServices}" later does not touch "{AddtionalServices2}" or
                // "{AddtionalServices3}".
                tplText = Regex.Replace(tplText, "{AddtionalServices3}", "{additionalServices_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{AddtionalServices2}", "{additionalServices_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{AddtionalServices}", "{additionalServices}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{SJAddress3}", "{sJAddress_third}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{SJAddress2}", "{sJAddress_second}", RegexOptions.IgnoreCase);



                tplText = Regex.Replace(tplText, "{JJAddress3}", "{jJAddress_third}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{JJAddress2}", "{jJAddress_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{YJCardNo3}", "{yJCardNo_third}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{YJCardNo2}", "{yJCardNo_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{destOperDepart}", "{sJOperateDepartShortName}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{expressT}", "{expressSign}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{DestAirPort2}", "{endAirportShortName}", RegexOptions.IgnoreCase);

                // Patterns start at the brace, so a template's leading "$" stays in place. For
                // example, "${SenderInfo}" becomes "${jJPeople}  ${jJMobile}  ${jJTelPhone}",
                // which is why each replacement's first field has no "$".
                tplText = Regex.Replace(tplText, "{SenderInfo3}", "{jJPeople_third}  ${jJMobile_third}  ${jJTelPhone_third}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{SenderInfo2}", "{jJPeople_second}  ${jJMobile_second}  ${jJTelPhone_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{SenderInfo}", "{jJPeople}  ${jJMobile}  ${jJTelPhone}", RegexOptions.IgnoreCase);


                tplText = Regex.Replace(tplText, "{ReceiverInfo3}", "{sJPeople_third}  ${sJMobile_third}  ${sJTelPhone_third}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{ReceiverInfo2}", "{sJPeople_second}  ${sJMobile_second}  ${sJTelPhone_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{ReceiverInfo}", "{sJPeople}  ${sJMobile}  ${sJTelPhone}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{TagCode}", "{yDCodeWithSecurityCode}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{TagCodeText}", "{yDCodeWithSecurityCodeText}", RegexOptions.IgnoreCase);

                // Old names pass through intermediate names that later steps rename again. For
                // example, "{siteName}" becomes "{jdBzDepartName}" here and then
                // "{destinationSiteName}" below, so reordering these lines changes the output.
                tplText = Regex.Replace(tplText, "{siteName}", "{jdBzDepartName}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{jdRoad}", "{jdDepartNumber}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{JDCode}", "{jdShopCode}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{JDCodeText}", "{jdShopCodeText}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{watermark}", "{waterMark}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{transportName}", "{transportType}", RegexOptions.IgnoreCase);

                // Together with the step that turns "{jdAllCateCenterName}" back into
                // "{targetSortCenterName}", a template's own "{targetSortCenterName}" ends up
                // under its original name.
                tplText = Regex.Replace(tplText, "{targetSortCenterName}", "{jdAllCateCenterName}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{temperatureName}", "{temperatureTypeName}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "入库号:\\${vipShopCode}", "{vipShopCodeText}", RegexOptions.IgnoreCase);

                 tplText = Regex.Replace(tplText, "\\$\\${parentCodeText}", "{parentCodeText}", RegexOptions.IgnoreCase);

                 // The pattern has no named groups, so .NET writes "${cpShortCode}" and
                 // "${cityShortCode}" as literal text, splitting one combined placeholder into two
                 // adjacent ones.
                 tplText = Regex.Replace(tplText, "\\${cpShortCode_cityShortCode}", "${cpShortCode}${cityShortCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{originCrossCode_OriginTabletrolleyCode}", "{originCrossCodeAndTrolleyCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{crossCode_TabletrolleyCode}", "{jdAllCateCenterNo}", RegexOptions.IgnoreCase);

                 // The C# string becomes a regex matching a literal backslash and dollar. This
                 // removes the backslash in front of ${jJNote} while keeping the label text before
                 // it.
                 tplText = Regex.Replace(tplText, "备注:\\\\\\${jJNote}", "备注:${jJNote}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jdBzDepartName}", "{destinationSiteName}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jdDepartNumber}", "{destinationRoad}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jdAllCateCenterName}", "{targetSortCenterName}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jdShopCode}", "{deliveryBarCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jdShopCodeText}", "{deliveryBarCodeText}", RegexOptions.IgnoreCase);
                // Completes a chain: "{crossCode_TabletrolleyCode}" becomes "{jdAllCateCenterNo}"
                // above and then "{destinationCode}" here.
                tplText = Regex.Replace(tplText, "{jdAllCateCenterNo}", "{destinationCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{receiptDepotAllName}", "{sJDepot}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{endAirportShortName}", "{destinationAirPort}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{destinationInfo}", "{destinationAirPort}", RegexOptions.IgnoreCase);



                // Completes a chain: "{originCrossCode_OriginTabletrolleyCode}" becomes
                // "{originCrossCodeAndTrolleyCode}" above and then "{originCode}" here.
                tplText = Regex.Replace(tplText, "{originCrossCodeAndTrolleyCode}", "{originCode}", RegexOptions.IgnoreCase);
                // From here on, the casing-only replacements run last, so their spelling wins. For
                // example, "{jJPeople}" produced from "{SenderInfo}" becomes "{jjPeople}" below,
                // and "{sJAddress_third}" becomes "{sjAddress_third}".
                tplText = Regex.Replace(tplText, "{dsAmount}", "{dsAmount}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{destinationAirport}", "{destinationAirport}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjAddress}", "{jjAddress}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjCompanyNa}", "{jjCompanyNa}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjMobile}", "{jjMobile}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjNote}", "{jjNote}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjPeople}", "{jjPeople}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjQH}", "{jjQH}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjTelPhone}", "{jjTelPhone}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjAddress}", "{sjAddress}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjCompanyNa}", "{sjCompanyNa}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjDepot}", "{sjDepot}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjMobile}", "{sjMobile}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjOperateDepartShortName}", "{sjOperateDepartShortName}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjPeople}", "{sjPeople}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjQH}", "{sjQH}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjTelPhone}", "{sjTelPhone}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjMobile_second}", "{jjMobile_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjMobile_third}", "{jjMobile_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjAddress_third}", "{jjAddress_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjSize}", "{jjSize}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jfWeight}", "{jfWeight}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{yjCardNo}", "{yjCardNo}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{ydCode}", "{ydCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{ydCodeText}", "{ydCodeText}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{ydCodeWithSecurityCode}", "{ydCodeWithSecurityCode}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{ydCodeWithSecurityCodeText}", "{ydCodeWithSecurityCodeText}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjCompanyNa_second}", "{jjCompanyNa_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjPeople_second}", "{jjPeople_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjPeople_third}", "{jjPeople_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{yjCardNo_second}", "{yjCardNo_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{yjCardNo_third}", "{yjCardNo_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjCompanyNa_third}", "{jjCompanyNa_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjTelPhone_second}", "{jjTelPhone_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjTelPhone_third}", "{jjTelPhone_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjCompanyNa_second}", "{sjCompanyNa_second}", RegexOptions.IgnoreCase);

                tplText = Regex.Replace(tplText, "{sjCompanyNa_third}", "{sjCompanyNa_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjPeople_second}", "{sjPeople_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjPeople_third}", "{sjPeople_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjTelPhone_second}", "{sjTelPhone_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjTelPhone_third}", "{sjTelPhone_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjMobile_second}", "{sjMobile_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjMobile_third}", "{sjMobile_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjAddress_second}", "{sjAddress_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{sjAddress_third}", "{sjAddress_third}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjAddress_second}", "{jjAddress_second}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{bfAmount}", "{bfAmount}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{dsHKAmount}", "{dsHKAmount}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{mjAmount}", "{mjAmount}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjTime}", "{jjTime}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{jjTimeInfo}", "{jjTimeInfo}", RegexOptions.IgnoreCase);
                tplText = Regex.Replace(tplText, "{originatingDistribution}", "{originatingDistribution}", RegexOptions.IgnoreCase);



                // Writes the converted text over the source file; no copy of the previous content
                // is kept.
                File.WriteAllText(currentFilePath, tplText);
            }
            MessageBox.Show("转化成功");
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            // Without a printer name the click does nothing and shows no message.
            if(string.IsNullOrWhiteSpace(txtPrinterName.Text))
            {
                return;
            }
            // The width follows the file name prefix, as in preview.
            bool is136 = Path.GetFileName(cmbTemplates.SelectedItem.As<string>()).StartsWith("136");
            // Sends the same inputs as preview (editor text, mock data, width code) to the named
            // printer.
            PrintUtil.Print(txtPrinterName.Text, richTextBox1.Text, MockDataJson(), is136 ? "136" : "210");
        }
    }
}
