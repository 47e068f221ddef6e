// Stand-in for WMI's Win32_Printer class, the only part of System.Management that BelmeDex uses:
// printers are PrinterSettings.InstalledPrinters, their status comes from CUPS (lpstat).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;

namespace System.Management
{
    public class PropertyData
    {
        public PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class PropertyDataCollection : List<PropertyData>
    {
        /// <summary>
        /// A missing property name gives null here, where System.Management throws a
        /// ManagementException.
        /// </summary>
        public PropertyData this[string propertyName] => Find(p => p.Name == propertyName);
    }

    public class ManagementObject : IDisposable
    {
        private readonly string _deviceId;

        /// <param name="path">win32_printer.DeviceId='NAME', with \ and ' escaped by a backslash</param>
        public ManagementObject(string path)
        {
            string value = path.Substring(path.IndexOf('=') + 1).Trim('\'');
            _deviceId = value.Replace("\\'", "'").Replace("\\\\", "\\");
        }

        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName] => Properties[propertyName]?.Value;

        public void Get()
        {
            Properties.Clear();
            Properties.Add(new PropertyData("Name", _deviceId));
            Properties.Add(new PropertyData("DeviceID", _deviceId));
            Properties.Add(new PropertyData("PrinterStatus", GetPrinterStatus(_deviceId)));
        }

        /// <summary>
        /// WMI's PrinterStatus from the CUPS state: idle 3, printing 4, disabled 7, otherwise 2 (unknown).
        /// </summary>
        private static ushort GetPrinterStatus(string printerName)
        {
            var startInfo = new ProcessStartInfo("lpstat", "-p \"" + printerName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            string state;
            using (Process process = Process.Start(startInfo))
            {
                state = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            if (state.Contains(" is idle")) return 3;
            if (state.Contains(" now printing")) return 4;
            if (state.Contains(" disabled")) return 7;
            return 2;
        }

        /// <summary>
        /// The stand-in holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher
    {
        /// <summary>
        /// This stub ignores the query, where System.Management runs the WQL query it is given; Get
        /// here always lists printers.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
        }

        /// <summary>
        /// Every installed printer, as SELECT * FROM Win32_Printer gives.
        /// </summary>
        public List<ManagementObject> Get()
        {
            return PrinterSettings.InstalledPrinters.Cast<string>().Select(name =>
            {
                var printer = new ManagementObject("win32_printer.DeviceId='" + name.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                printer.Get();
                return printer;
            }).ToList();
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        /// <summary>
        /// Does nothing here, where System.Management connects to the scope's WMI namespace.
        /// </summary>
        public void Connect()
        {
        }
    }
}
