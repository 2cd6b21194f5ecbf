using System;
using System.Net;
using System.IO;
using System.Windows;


namespace Analytics
{
    /// <summary>
    /// Posts one byte buffer with HTTP POST and reports the result through a callback. The buffer
    /// and callback are kept in fields, so one instance should carry one upload at a time; a second
    /// Upload call before the first finishes would replace them.
    /// </summary>
    internal class DataUploader
    {
        private byte[] PostData;
        private UploadCallback FinishCallBack;

        public DataUploader()
        {
        }

        /// <summary>
        /// Sends the data to the server using the HTTP POST method.
        /// </summary>
        /// <param name="url">URL to send the request to.</param>
        /// <param name="postData">Data to post.</param>
        /// <param name="FinishCallBack">Called after posting results are available.</param>
        public void Upload(Uri url, byte[] postData, UploadCallback FinishCallBack)
        {
            DebugLogger.Log("POST " + url.AbsoluteUri + " Postdata length:" + postData.Length);
            PostData = postData;
            this.FinishCallBack = FinishCallBack;
            //create http web request
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            // The body is written in GetRequestStreamCallback once the request stream is ready, and
            // the response is read after that. Nothing runs on the calling thread past this point.
            request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request);
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            DebugLogger.Log("GetRequestStreamCallback");
            HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                Stream postStream = request.EndGetRequestStream(asynchronousResult);

                // Disposing the writer also closes the request stream, even when the write fails.
                // The request has to be closed before BeginGetResponse, or the body is not complete.
                using (BinaryWriter writer = new BinaryWriter(postStream))
                {
                    writer.Write(PostData);
                }
                DebugLogger.Log("BeginGetResponse");
                request.BeginGetResponse(new AsyncCallback(ResponseCallback), request);
            }
            catch (Exception ex)
            {
                // No response will come, so the caller gets its one callback here, with null.
                DebugLogger.Log("Post data Error occur!" + ex.StackTrace);
                FinishCallBack(null);
            }
        }

        private void ResponseCallback(IAsyncResult asynchronousResult)
        {
            DebugLogger.Log("ResponseCallback");
            HttpWebRequest req = asynchronousResult.AsyncState as HttpWebRequest;

            // resp stays null if EndGetResponse throws, and a non-OK status usually comes back as
            // a WebException. So the callback gets null for failures and has to handle that.
            HttpWebResponse resp = null;
            try
            {
                resp = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (resp != null
                     && resp.StatusCode == HttpStatusCode.OK)
                {
                    DebugLogger.Log("BeginGetResponse request ok");
                }
                else
                {
                    DebugLogger.Log("BeginGetResponse request error.  response code : " + ((resp == null) ? "" : resp.StatusCode.ToString()) + "  " + ((resp == null) ? "" : resp.ToString()));
                }
            }
            catch (WebException wex)
            {
                DebugLogger.Log("Post data Error occur!" + wex.StackTrace);
            }
            catch (Exception ex)
            {
                DebugLogger.Log("Post data Error occur!" + ex.StackTrace);
            }
            // Runs on the success path and on both failure paths, so the caller always gets
            // exactly one callback per upload, on a background thread.
            DebugLogger.Log("Do callback");
            FinishCallBack(resp);
        }

        public delegate void UploadCallback(HttpWebResponse response);
    }
}
