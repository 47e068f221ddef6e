using System;
using System.IO;

namespace BelmeDex.Common
{
    /// <summary>
    /// Writes log lines to Log\yyyy-MM-dd.log under the program folder, one file a day.
    /// </summary>
    public class LogHelper
    {
        public static LogHelper LogInstance { get; } = new LogHelper();

        private readonly object _lock = new object();
        private readonly string _logDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");

        public void Write(string text, LogMessageType type)
        {
            Write(new LogMessage(text, type));
        }

        public void Write(Exception ex, LogMessageType type, string source)
        {
            Write(new LogMessage(source + "\t" + ex, type));
        }

        private void Write(LogMessage message)
        {
            // Timers, the socket and the UI thread write at the same time.
            lock (_lock)
            {
                Directory.CreateDirectory(_logDirectory);
                File.AppendAllText(Path.Combine(_logDirectory, message.Datetime.ToString("yyyy-MM-dd") + ".log"), message.ToString());
            }
        }
    }

    public class LogMessage
    {
        /// <summary>
        /// 消息警告级别类型内容
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 消息警告级别类型
        /// </summary>
        public LogMessageType Type { get; set; }

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime Datetime { get; set; }


        /// <summary>
        /// Empty text with type Unknown, stamped with the current local time.
        /// </summary>
        public LogMessage() : this("", LogMessageType.Unknown)
        {
        }

        public LogMessage(string text, LogMessageType messageType) : this(DateTime.Now, text, messageType)
        {
        }

        public LogMessage(DateTime dateTime, string text, LogMessageType messageType)
        {
            Datetime = dateTime;
            Type = messageType;
            Text = text;
        }

        /// <summary>
        /// ToString override
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Invariant culture keeps the date format independent of the machine locale. Type is
            // not written, and entries end with "\n".
            return Datetime.ToString(System.Globalization.CultureInfo.InvariantCulture) + @"	" + Text + "\n";
        }

    }

    /// <summary>
    /// 日志消息级别
    /// </summary>
    public enum LogMessageType
    {
        /// <summary>
        /// Explicit values fix each number regardless of member order. Unknown is 0, the default
        /// for an unset field.
        /// </summary>
        Unknown = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Success = 4
    }

}
