using System;
using System.Net.Http;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// HTTP client for one server: Link gives the base address, timeout (seconds) and a tag for
    /// the console; getString fetches a path. After each request Answered tells whether the
    /// server answered at all (else NoAnswerReason), Succeeded whether with a 2xx Status.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private readonly HttpClient client;
        private string tag = string.Empty;

        public bool Answered { get; private set; }
        public bool Succeeded { get; private set; }
        public int Status { get; private set; }
        public string NoAnswerReason { get; private set; } = string.Empty;

        /// <summary>
        /// keepAlive false closes the connection after each request; acceptAnyCertificate skips
        /// the check of an https server's certificate.
        /// </summary>
        public SOLNOTECHttp(bool keepAlive, bool acceptAnyCertificate)
        {
            HttpClientHandler handler = new HttpClientHandler();
            if (acceptAnyCertificate)
                handler.ServerCertificateCustomValidationCallback = (m, c, ch, e) => true;
            client = new HttpClient(handler);
            client.DefaultRequestHeaders.ConnectionClose = !keepAlive;
        }

        public void Link(string url, int timeout, string tag)
        {
            this.tag = tag ?? string.Empty;
            onConsole?.Invoke(string.Format("SOLNOTECHttp {0} Link {1} {2}s", this.tag, url, timeout));
            client.BaseAddress = new Uri(url);
            client.Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : 100);
        }

        public void AddDefaultHeader(string name, string value)
        {
            client.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
        }

        /// <summary>
        /// Returns the body, or null when no attempt was answered with success. A request the
        /// server answered is not repeated.
        /// </summary>
        public string getString(string path, int attempts)
        {
            string body = null;
            for (int i = 0; i < Math.Max(1, attempts); i++)
            {
                Answered = Succeeded = false;
                Status = 0;
                try
                {
                    using (HttpResponseMessage response = client.GetAsync(path).GetAwaiter().GetResult())
                    {
                        Answered = true;
                        Status = (int)response.StatusCode;
                        Succeeded = response.IsSuccessStatusCode;
                        onConsole?.Invoke(string.Format("SOLNOTECHttp {0} GET {1} => {2}", tag, path, Status));
                        if (Succeeded)
                            body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return body;
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
                {
                    NoAnswerReason = (ex.InnerException ?? ex).Message;
                    onConsole?.Invoke(string.Format("SOLNOTECHttp {0} GET {1} no answer {2}", tag, path, NoAnswerReason));
                }
                catch (Exception ex)
                {
                    NoAnswerReason = ex.Message;
                    onException?.Invoke(string.Format("SOLNOTECHttp {0} GET {1}", tag, path), ex);
                    break;
                }
            }
            return body;
        }

        void IDisposable.Dispose()
        {
            client.Dispose();
        }
    }
}
