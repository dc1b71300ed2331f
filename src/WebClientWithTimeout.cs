using System;
using System.Net;

namespace SMSPanel.Common
{
    public class WebClientWithTimeout : WebClient
    {
        private readonly int _timeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="WebClientWithTimeout"/> class.
        /// </summary>
        /// <param name="timeout">timeout in second</param>
        public WebClientWithTimeout(int timeout)
        {
            // Seconds are converted to milliseconds; the default of 3 gives 3000.
            _timeout = timeout * 1000;
        }

        /// <summary>
        /// Returns a <see cref="T:System.Net.WebRequest" /> object for the specified resource.
        /// </summary>
        /// <param name="uri">A <see cref="T:System.Uri" /> that identifies the resource to request.</param>
        /// <returns>
        /// A new <see cref="T:System.Net.WebRequest" /> object for the specified resource.
        /// </returns>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            if (request != null)
                request.Timeout = _timeout;
            return request;
        }

        public static bool InvokeUrl(string url, int timeout = 3)
        {
            var result = true;
            using (var client = new WebClientWithTimeout(timeout))
            {
                try
                {
                    // The response body is discarded. The result is true only if the download
                    // finishes without any exception, including a timeout or an HTTP error status.
                    client.DownloadString(url);
                }
                catch (Exception)
                {
                    result = false;
                }
            }

            return result;
        }
    }
}
