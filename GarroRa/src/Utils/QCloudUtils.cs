/*
 * Uploads a byte array with a single HTTP PUT to a URL issued by the server, adding an
 * Authorization header only when one is given. Any WebException from sending the body or from the
 * response becomes a BizException. That exception's message carries the server's error body when
 * there is one.
 */
using System;
using System.IO;
using System.Net;
using NY.Common.Exceptions;

namespace GarroRa.Utils
{
    /// <summary>
    /// 对象存储上传：把数据 PUT 到服务端发放的临时上传地址
    /// </summary>
    public static class QCloudUtils
    {
        public static void Put(string putUrl, string authorization, byte[] data)
        {
            var request = (HttpWebRequest)WebRequest.Create(putUrl);
            request.Method = "PUT";
            if (!string.IsNullOrEmpty(authorization))
            {
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            }
            request.ContentType = "application/octet-stream";
            request.ContentLength = data.Length;
            try
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                // GetResponse completes the request and turns a non-success status into a
                // WebException; the response is disposed at once because nothing is read from it.
                using (request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                throw new BizException("上传文件失败：" + ReadError(ex));
            }
        }

        private static string ReadError(WebException ex)
        {
            // With no response at all the exception message is used, and an empty error body also
            // falls back to it.
            if (ex.Response == null) return ex.Message;
            using (var reader = new StreamReader(ex.Response.GetResponseStream()))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrEmpty(text) ? ex.Message : text;
            }
        }
    }
}
