/*
 * Lists the installed printers in a list box and prints a fixed template for the selected one,
 * writing printer, queue and WebSocket details to the console along the way. Loading the form
 * fills the list, logs the printer list and WebSocket state, logs each local print queue, and then
 * starts the socket server with the app id. The print button combines the "136" template with mock
 * JSON. Double-clicking a printer checks its WMI status. The third button reads a stored message
 * from 1.txt, then saves, prints and logs the print task list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Printing;
using System.Windows.Forms;
using GenCode128;
using BelmeDex.Common;
using BelmeDex.PrintUtils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocket4Net;
namespace BelmeDex
{
public class frmTest : Form
{
    private Button btnPrint;
    private ListBox listBox1;
    private Button button1;
    private IContainer components = null;

    public frmTest()
    {
        InitializeComponent();
    }

    private void frmTest_Load(object sender, EventArgs e)
    {
        RequestApi api = new RequestApi();
        api.GetVersion();



        // InstalledPrinters is a non-generic collection, so Cast<string> turns it into a list that
        // can be indexed.
        List<string> printerList = System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>().ToList();

        for (int i = 0; i < printerList.Count(); i++)
        {
            listBox1.Items.Add(printerList[i]);
        }

        Console.WriteLine(new JsFunctions().net_getWebSocketState() + "1");
        TestOfLocalPrintServer();
        // The socket server starts only after the printer list and queue logging above have
        // finished.
        BelmeDex.Common.SocketHelper.ServerStart(new JsFunctions().net_getAppId());
    }

    /// <summary>
    /// Each Win32_Printer property value is used directly as a zero-based array index, so a
    /// PrinterStatus of 2 prints "Idle". A value beyond the array's end throws
    /// IndexOutOfRangeException. The closing ReadLine blocks until a console line is entered.
    /// </summary>
    private void TestOfWin32Printer()
    {
        //注意搜索的类名Win32_Printer
        ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_Printer");
        foreach (ManagementObject printer in objSearcher.Get())
        {
            Console.WriteLine("-----------" + printer.ToString());
            string[] PrinterStatusList = {"Other", "Unknown", "Idle", "Printing", "WarmUp",
                                             "Stopped Printing","Offline"};
            string[] PrinterStateList = { "Paused", "Error", "Pending Deletion", "Paper Jam", "Paper Out",
                                             "Manual Feed", "Paper Problem", "Offline", "IO Active", "Busy",
                                             "Printing", "Output Bin Full", "Not Available", "Waiting",
                                             "Processing", "Initialization", "Warming Up", "Toner Low",
                                             "No Toner", "Page Punt", "User Intervention Required",
                                             "Out of Memory", "Door Open",
                                             "Server_Unknown", "Power Save"};
            foreach (PropertyData data in printer.Properties)
            {
                if (data.Name == "Caption" || data.Name == "Default" || data.Name == "ServerName")
                {
                    Console.WriteLine(data.Name + " = " + data.Value?.ToString());
                }
                else if (data.Name == "PrinterState")
                {
                    Console.WriteLine(data.Name + " = " + PrinterStateList[Convert.ToInt32(data.Value)]);
                }
                else if (data.Name == "PrinterStatus")
                {
                    Console.WriteLine(data.Name + " = " + PrinterStatusList[Convert.ToInt32(data.Value)]);
                }
            }
            Console.WriteLine();
        }
        Console.ReadLine();
    }

    private void btnPrint_Click(object sender, EventArgs e)
    {
        // The template is read before the selection check, so a missing Templates/136.jsonc throws
        // even when no printer is selected.
        var template = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.StartupPath, "Templates", "136.jsonc"));
        if (listBox1.SelectedItem == null)
        {
            return;
        }
        string printername = listBox1.SelectedItem.ToString();
        // The same "136" used in the template file name is passed with the printer name, the
        // template text and the mock data string.
        PrintUtil.Print(printername, template, MockDataJson(), "136");
    }

    /// <summary>
    /// Parses mockData.json, sets jJNote to a long repeated text and serializes the object again.
    /// The loop assigns the same key on every pass, so one property gives the same result as many.
    /// An object with no properties comes back without jJNote.
    /// </summary>
    private string MockDataJson()
    {
        var data = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.StartupPath, "mockData.json"));
        var json = JsonConvert.DeserializeObject<JObject>(data);
        //长文本
        foreach (var item in json.Properties().ToList())
        {
            json["jJNote"] = "测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试测试";
        }
        return JsonConvert.SerializeObject(json);
    }


    private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (listBox1.SelectedItem == null)
        {
            return;
        }
        string printerName = listBox1.SelectedItem.ToString();
        // The returned bool is not used here; the call only runs the WMI query.
        IsPrinterEnable(printerName);
    }

    /// <summary>
    /// Connects to root\cimv2 and walks every Win32_Printer. Names are compared case-insensitively
    /// by lowering both sides, and the first match decides the result.
    /// </summary>
    public static bool IsPrinterEnable(string PrinterName)
    {
        ManagementScope scope = new ManagementScope(@"root\cimv2");
        scope.Connect();

        // Select Printers from WMI Object Collections
        ManagementObjectSearcher searcher = new ManagementObjectSearcher(
        "select * from Win32_Printer");

        string printerName = string.Empty;
        foreach (ManagementObject printer in searcher.Get())
        {
            printerName = printer["Name"].ToString();
            if (printerName.ToLower() == PrinterName.ToLower())
            {

                // Only the status codes "3" (idle) and "4" (printing) count as enabled; any other
                // code, "7" (offline) among them, or no printer with a matching name, returns false.
                return new string[] { "3", "4" }.Contains(printer["PrinterStatus"].ToString().ToLower());
            }
        }
        return false;
    }

    /// <summary>
    /// Each local queue has its IsOffline flag logged and its name collected. Each queue is
    /// disposed as soon as it has been read.
    /// </summary>
    private void TestOfLocalPrintServer()
    {
        JsFunctions functions = new JsFunctions();
        Console.WriteLine(functions.net_getPrinterList());
        Console.WriteLine("111111");
        Console.WriteLine(functions.net_getWebSocketState());
        List<string> printerNameList = new List<string>();
        // The stacked using blocks dispose the queue collection first and the print server last.
        using (LocalPrintServer server = new LocalPrintServer())
        //获取本地打印机队列集合
        using (PrintQueueCollection localPrinterCollection = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local }))
        {
            foreach (PrintQueue pq in localPrinterCollection)
            {
                //获取本地打印机或打印机的名称
                string printerName = pq.Name;
                Console.WriteLine(pq.IsOffline);
                printerNameList.Add(printerName);
                pq.Dispose();
            }
        }
    }

    /// <summary>
    /// The records from msgData are saved through SaveDataToDB before they are printed. The task
    /// list for status 已打印 is queried only after both steps.
    /// </summary>
    private void button1_Click(object sender, EventArgs e)
    {
        SystemTimer systemTimer = new SystemTimer();
        systemTimer.Start();
        var testJson = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.StartupPath, "1.txt"));
        JObject job = JObject.Parse(testJson);
        var msgData = job["msgData"];
        List<PrintInfoModel> datalist = BelmeDex.Common.SocketHelper.JTokenToModel(msgData);
        BelmeDex.Common.SocketHelper.SaveDataToDB(datalist);

        BelmeDex.Common.SocketHelper.Print(datalist);
        var taskList = new JsFunctions().net_getPrintTaskList("", (int)CommonEnums.PrintStatus.已打印, "", "", 10, 1);
        Console.WriteLine(taskList);

    }

    /// <summary>
    /// components is null unless the designer code creates it, so only the base disposal runs in
    /// that case.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// SuspendLayout and ResumeLayout(false) set every control's bounds in one batch.
    /// IntegralHeight is false, so the list box keeps exactly 617×319 instead of snapping to whole
    /// rows.
    /// </summary>
    private void InitializeComponent()
    {
        this.btnPrint = new Button();
        this.listBox1 = new ListBox();
        this.button1 = new Button();
        this.SuspendLayout();
        // 
        // btnPrint
        // 
        this.btnPrint.Location = new Point(55, 22);
        this.btnPrint.Name = "btnPrint";
        this.btnPrint.Size = new Size(75, 23);
        this.btnPrint.TabIndex = 0;
        this.btnPrint.Text = "打印";
        this.btnPrint.UseVisualStyleBackColor = true;
        this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
        // 
        // listBox1
        // 
        this.listBox1.Font = new Font("宋体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
        this.listBox1.FormattingEnabled = true;
        this.listBox1.IntegralHeight = false;
        this.listBox1.ItemHeight = 21;
        this.listBox1.Location = new Point(55, 60);
        this.listBox1.Name = "listBox1";
        this.listBox1.Size = new Size(617, 319);
        this.listBox1.TabIndex = 1;
        this.listBox1.MouseDoubleClick += new MouseEventHandler(this.listBox1_MouseDoubleClick);
        // 
        // button1
        // 
        this.button1.Location = new Point(750, 363);
        this.button1.Name = "button1";
        this.button1.Size = new Size(75, 23);
        this.button1.TabIndex = 2;
        this.button1.Text = "button1";
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new EventHandler(this.button1_Click);
        // 
        // frmTest
        // 
        this.AutoScaleDimensions = new SizeF(6F, 12F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new Size(884, 501);
        this.Controls.Add(this.button1);
        this.Controls.Add(this.listBox1);
        this.Controls.Add(this.btnPrint);
        this.Name = "frmTest";
        this.Text = "frmTest";
        this.Load += new EventHandler(this.frmTest_Load);
        this.ResumeLayout(false);
    }
}
}
