/*
 * Sends tracking URLs as fire-and-forget HTTP GET requests whose responses are read and discarded;
 * errors in the completion are swallowed, so callers learn nothing of success.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace MelteRa
{
    /// <summary>
    /// 网络数据请求
    /// </summary>
    class ServerOperationControler
    {
       internal  static void SendErrorInfo(Exception e)
        {
        }

        internal static void SendTrackInfoToServer(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // Appends a number from 100 to 9999 so repeated hits differ; the parameter starts
                // with "&", so the URL is expected to carry a query string already. Null or empty
                // URLs send nothing.
                url += "&wprandom=" + CommonUtil.RandomNum.Next(100, 10000);
                UriBuilder builder = new UriBuilder(url);
                HttpWebRequest request = HttpWebRequest.Create(builder.Uri) as HttpWebRequest;
                request.BeginGetResponse(HandleTrackInfoResponse, request);
            }
        }

        static void HandleTrackInfoResponse(IAsyncResult asyncResult)
        {
            HttpWebRequest request = asyncResult.AsyncState as HttpWebRequest;
            try
            {
                HttpWebResponse response = request.EndGetResponse(asyncResult) as HttpWebResponse;
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader responseReader = new StreamReader(stream))
                    {
                        responseReader.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
