/*
 * Models a file download: the request carries only an absolute URL, and the response carries a
 * status code and a body that is never null, readable as UTF-8 text or as raw bytes.
 */
using System.Text;

namespace Core.Server.http.impl
{
    /// <summary>
    /// A plain file download (GET of an absolute URL).
    /// </summary>
    public class DownloadFileRequest
    {
        public string Url { get; private set; }

        public DownloadFileRequest(string url)
        {
            Url = url;
        }
    }

    public class DownloadFileResponse
    {
        private readonly byte[] body;

        public DownloadFileResponse(int statusCode, byte[] body)
        {
            StatusCode = statusCode;
            // A null body becomes an empty array, so GetBodyAsText returns an empty string rather
            // than throwing.
            this.body = body ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        public string GetBodyAsText()
        {
            return Encoding.UTF8.GetString(body);
        }

        public byte[] GetBodyAsBinary()
        {
            return body;
        }
    }
}
