namespace SysAutoUpdater
{
    /// <summary>
    /// 日志类型枚举
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 按天
        /// </summary>
        Daily,
        /// <summary>
        /// 按周
        /// </summary>
        Weekly,
        /// <summary>
        /// 按月
        /// </summary>
        Monthly,
        /// <summary>
        /// 按年份
        /// </summary>
        Annually
    }

    /// <summary>
    /// 日志消息类型枚举
    /// </summary>
    public enum LogMessageType
    {
        /// <summary>
        /// 未定义
        /// </summary>
        Unknown,
        /// <summary>
        /// 正常
        /// </summary>
        Information,
        /// <summary>
        /// 警告
        /// </summary>
        Warning,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        /// <summary>
        /// 操作成功
        /// </summary>
        Success
    }
}
