namespace BelmeDex.Common
{
    public static class CommonEnums
    {
        /// <summary>
        /// Print state of a stored job; 全部 (0) is the list filter for every state.
        /// </summary>
        public enum PrintStatus
        {
            全部 = 0,
            未打印 = 1,
            已打印 = 2
        }
    }
}
