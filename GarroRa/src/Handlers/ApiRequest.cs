/*
 * Sends synchronous HTTP requests with HttpWebRequest, putting the token in a request header, and
 * turns JSON response text into typed results with Json.NET. Each public Get or PostAsJson method
 * builds the URL or body and goes through Send. Send writes the body and reads the whole reply as
 * UTF-8. On a WebException, Send throws a BizException carrying either the transport message or
 * the server's error text extracted by GetMessage. An empty reply body yields default(T).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NY.Common.Exceptions;

namespace GarroRa.Handlers
{
    /// <summary>
    /// 云端接口请求：JSON over HTTP，令牌放在请求头 token 中。应答体就是结果的 JSON；
    /// 非 2xx 应答或连接失败转为 BizException，消息为服务端返回的文本
    /// </summary>
    internal class ApiRequest
    {
        /// <summary>
        /// Header the token is sent under; a null token is sent as an empty header value.
        /// </summary>
        private const string TokenHeader = "token";
        private readonly string _tokenId;

        public ApiRequest(string tokenId)
        {
            _tokenId = tokenId;
        }

        public T Get<T>(string url, Dictionary<string, string> query)
        {
            var text = Send("GET", AppendQuery(url, query), null);
            return Deserialize<T>(text);
        }

        /// <summary>
        /// Discards the reply text, but errors still surface as BizException.
        /// </summary>
        public void Get(string url, Dictionary<string, string> query)
        {
            Send("GET", AppendQuery(url, query), null);
        }

        public void PostAsJson<TReq>(string url, TReq body)
        {
            Send("POST", url, JsonConvert.SerializeObject(body));
        }

        public TRes PostAsJson<TReq, TRes>(string url, TReq body)
        {
            var text = Send("POST", url, JsonConvert.SerializeObject(body));
            return Deserialize<TRes>(text);
        }

        /// <summary>
        /// Example: "a/b" with {x:"1", y:null} becomes "a/b?x=1&amp;y="; if the url already
        /// contains '?', the first pair is joined with '&amp;' instead. Keys and values are
        /// percent-escaped, and null values become empty.
        /// </summary>
        private static string AppendQuery(string url, Dictionary<string, string> query)
        {
            if (query == null || query.Count == 0) return url;
            var sb = new StringBuilder(url);
            var first = url.IndexOf('?') < 0;
            foreach (var kv in query)
            {
                sb.Append(first ? '?' : '&');
                first = false;
                sb.Append(Uri.EscapeDataString(kv.Key)).Append('=').Append(Uri.EscapeDataString(kv.Value ?? string.Empty));
            }
            return sb.ToString();
        }

        private static T Deserialize<T>(string text)
        {
            // An empty body, such as a 2xx reply with no content, gives null for reference types
            // and zero for value types instead of a deserialization error.
            if (string.IsNullOrEmpty(text)) return default(T);
            return JsonConvert.DeserializeObject<T>(text);
        }

        private string Send(string method, string url, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers[TokenHeader] = _tokenId ?? string.Empty;
            request.Accept = "application/json";
            try
            {
                // Only the POST methods pass JSON; a GET sends no body and no content type.
                if (json != null)
                {
                    var data = Encoding.UTF8.GetBytes(json);
                    request.ContentType = "application/json; charset=utf-8";
                    // ContentLength is the UTF-8 byte count, not the character count, so multibyte
                    // Chinese text is measured correctly.
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return ReadText(response);
                }
            }
            catch (WebException ex)
            {
                // Non-2xx replies arrive as a WebException with a Response; timeouts and
                // connection failures have none and keep the framework's message.
                var response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    throw new BizException(ex.Message);
                }
                // Disposes the error response after its body has been read into the message.
                using (response)
                {
                    throw new BizException(GetMessage(ReadText(response), response));
                }
            }
        }

        private static string ReadText(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 服务端的错误文本：JSON 字符串取其值，JSON 对象取 Message，否则原样使用
        /// </summary>
        private static string GetMessage(string text, HttpWebResponse response)
        {
            // An empty error body falls back to the status code and description, e.g. "500
            // Internal Server Error".
            if (string.IsNullOrWhiteSpace(text))
            {
                return $"{(int)response.StatusCode} {response.StatusDescription}";
            }
            try
            {
                // Examples: the JSON string "\"Not found\"" gives Not found; {"message":"x"} gives
                // x, because the key lookup ignores case; other JSON, or non-JSON text such as an
                // HTML page, is returned unchanged.
                var token = JToken.Parse(text);
                if (token.Type == JTokenType.String) return (string)token;
                if (token is JObject obj)
                {
                    var message = obj.GetValue("Message", StringComparison.OrdinalIgnoreCase);
                    if (message != null) return message.ToString();
                }
            }
            catch (JsonReaderException)
            {
            }
            return text;
        }
    }
}
