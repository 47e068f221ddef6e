/*
 * Sends a JSON body by POST to an API endpoint read from configuration and parses the reply as a
 * JSON object. GetResultFromOpenApi serializes the request dictionary once, then calls HttpRequest
 * up to three times and returns the first non-null result. HttpRequest relies on
 * GetHttpWebResponse, which logs web errors and returns null so the loop can try again. The
 * endpoint is set once in the static constructor, and every request resets the process-wide
 * certificate check to accept only certificates with no policy errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BelmeDex.Common
{
    /// <summary>
    /// 请求公共api工具类
    /// </summary>
    public static class WebApiUtil
    {
        public static string openUrl = "";
        static WebApiUtil()
        {
            // The appSettings key "openUrl" overrides the built-in endpoint, and a missing key
            // falls back to it.
            openUrl = System.Configuration.ConfigurationManager.AppSettings["openUrl"] ?? "https://api.parcel-service.example/router/rest";
        }
        #region 请求公共的接口

        /// <summary>
        /// 公共接口请求
        /// </summary>
        /// <param name="requestData">请求参数</param>
        /// <param name="method">方法名</param>
        /// <returns></returns>
        public static JObject GetResultFromOpenApi(Dictionary<string, object> requestData, string method)
        {
            try
            {
                JObject result = null;
                var requestJson = JsonConvert.SerializeObject(requestData);
                //请求三次，如果请求出现异常
                for (int i = 0; i < 3; i++)
                {
                    // Null means no response was obtained; if all three attempts give null, the
                    // method returns null rather than an empty object.
                    result = HttpRequest(requestJson, method);
                    if (result != null)
                    {
                        return result;
                    }
                }
                //服务器请求异常
                return result;
            }
            catch (Exception)
            {
                // Any exception, such as a reply that is not valid JSON, ends the retries at once.
                // Callers therefore see an empty JObject on a parse failure but null when the
                // server never answered.
                return new JObject();
            }
        }
        public static JObject HttpRequest(string requestData, string method)
        {
            string responseData = null;
            using (HttpWebResponse httpWebResponse = GetHttpWebResponse(requestData, method))
            {
                // With no response, this returns null so that the caller tries again.
                if (httpWebResponse == null)
                {
                    return null;
                }

                using (Stream responseStream = httpWebResponse.GetResponseStream())
                {
                    StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                    responseData = streamReader.ReadToEnd();

                    streamReader.Close();
                    responseStream.Close();
                }
            }
            // The text was fully read before the response was disposed. A reply that is an array
            // or not JSON throws here, and GetResultFromOpenApi catches it.
            return JObject.Parse(responseData);
        }

        /// <summary>
        /// 获取请求响应对象HttpWebResponse
        /// </summary>
        /// <param name="requestData">请求参数</param>
        /// <param name="method">请求对象</param>
        /// <returns>HttpWebResponse</returns>
        private static HttpWebResponse GetHttpWebResponse(string requestData, string method)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(openUrl);
            // This callback is global to the process, so it applies to every HTTPS connection made
            // afterwards, not only to this endpoint.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            request.Method = "POST";
            request.Headers.Set("method", method);
            request.Headers.Set("appkey", "YOUR_APP_KEY");
            request.Headers.Set("format", "json");
            request.ContentType = "application/json";
            request.Headers.Set("Pragma", "no-cache");
            // A null Proxy sends the request directly and bypasses any system proxy.
            request.Proxy = null;

            if (!string.IsNullOrEmpty(requestData))
            {
                byte[] bodyBytes = Encoding.UTF8.GetBytes(requestData);
                // ContentLength is the UTF-8 byte count, not the string length; for example, two
                // Chinese characters take 6 bytes.
                request.ContentLength = bodyBytes.Length;
                Stream stream = null;
                try
                {
                    stream = request.GetRequestStream();
                    stream.Write(bodyBytes, 0, bodyBytes.Length);
                    stream.Close();
                }
                catch (WebException exception)
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                    // A failed body write is only logged. The code still calls GetResponse below,
                    // and if that fails too, the method returns null.
                    LogHelper.LogInstance.Write(exception, LogMessageType.Error, "GetHttpWebResponse");
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException exception)
            {
                // A WebException for an HTTP error status carries that response. It is disposed so
                // the connection is freed, its body is dropped, and null is returned so the caller
                // tries again.
                exception.Response?.Dispose();
                LogHelper.LogInstance.Write(exception, LogMessageType.Error, "GetHttpWebResponse");
            }
            return null;
        }
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // Any chain or name error makes the TLS handshake fail, which shows up above as a
            // WebException.
            return errors == SslPolicyErrors.None;
        }
        #endregion
    }
}
