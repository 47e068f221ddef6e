using LiteDB;

namespace BelmeDex.Common
{
    /// <summary>
    /// 信息类型枚举
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// No explicit values, so numbers follow declaration order, Information 0 through Success
        /// 5. Reordering changes them.
        /// </summary>
        Information,
        Error,
        OkCancelQuestion,
        YesNoQuestion,
        Warning,
        Success
    }
    /// <summary>
    /// Defines the type of the log.
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// The log is created daily.
        /// </summary>
        Daily,
        /// <summary>
        /// The log is created weekly.
        /// </summary>
        Weekly,
        /// <summary>
        /// The log is created monthly.
        /// </summary>
        Monthly,
        /// <summary>
        /// The log is created annually.
        /// </summary>
        Annually
    }
}
