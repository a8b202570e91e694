using System.Net;
using System.Net.Http;

namespace Common.IO
{
    /// <summary>
    /// HttpClient that accepts and unpacks gzip and deflate responses.
    /// </summary>
    public class GZipHttpClient : HttpClient
    {
        public GZipHttpClient()
            : base(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate })
        {
        }
    }
}
