using BelmeDex.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace BelmeDex.Common
{
    /// <summary>
    /// Calls of the open API; each returns null when the answer has no code 0 or no data.
    /// </summary>
    public class RequestApi
    {
        public VersionModel GetVersion()
        {
            return GetData<VersionModel>(new Dictionary<string, object>(), "printclient.version.get");
        }

        public List<TemplateInfo> GetTemplates(string noType)
        {
            var requestData = new Dictionary<string, object>
            {
                { "noType", noType }
            };
            return GetData<List<TemplateInfo>>(requestData, "printclient.template.list");
        }

        private static T GetData<T>(Dictionary<string, object> requestData, string method) where T : class
        {
            JObject result = WebApiUtil.GetResultFromOpenApi(requestData, method);
            JToken data = result?["data"];
            if (result?.Value<int?>("code") != 0 || data == null || data.Type == JTokenType.Null)
            {
                return null;
            }
            return data.ToObject<T>();
        }
    }
}
