using System;

namespace BelmeDex.Common
{
    /// <summary>
    /// One print job as stored in LiteDB; id is the document id and data the item's data as JSON text.
    /// </summary>
    public class PrintInfoModel
    {
        public string id { get; set; }
        public string ydCode { get; set; }
        public string templateId { get; set; }
        public string data { get; set; }
        public int printStatus { get; set; }
        public DateTime createTime { get; set; }
    }
}
