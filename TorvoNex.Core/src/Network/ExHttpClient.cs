using System.Net;
using System.Net.Http;

namespace TorvoNex.Core.Network
{
    /// <summary>
    /// HttpClient with the project's defaults (User-Agent, decompression) and the UI locale for requests.
    /// </summary>
    public class ExHttpClient : HttpClient
    {
        /// <summary>The UI language sent with requests, e.g. "en" or "tr".</summary>
        public static string CurrentLocale { get; set; } = "en";

        public ExHttpClient()
            : base(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.All })
        {
            DefaultRequestHeaders.UserAgent.ParseAdd($"TorvoNex/{typeof(ExHttpClient).Assembly.GetName().Version?.ToString(3)}");
        }

        public static void ApplyLocaleHeaders(HttpRequestMessage request)
        {
            if (!string.IsNullOrWhiteSpace(CurrentLocale))
                request.Headers.AcceptLanguage.ParseAdd(CurrentLocale);
        }
    }
}
