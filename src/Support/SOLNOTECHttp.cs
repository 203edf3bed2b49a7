using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// JSON requests over one HttpClient; keeps the last response and its body.
    /// </summary>
    public class SOLNOTECHttp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        /// <summary>
        /// Drops CR and LF from every body before it is kept.
        /// </summary>
        public bool RemoveCRLF;

        private readonly HttpClient _client;
        private string _content;

        /// <summary>
        /// The last response, null when the last request threw.
        /// </summary>
        public HttpResponseMessage Response { get; private set; }

        public SOLNOTECHttp(bool allowRedirect, bool ignoreCertificate)
        {
            HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = allowRedirect };
            if (ignoreCertificate)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            _client = new HttpClient(handler);
        }

        /// <summary>
        /// Sets the base address and the timeout; false when the URL is not absolute.
        /// </summary>
        public bool Link(string url, int timeoutSeconds, string name)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECHttp)} - {nameof(Link)} {name} => {url}");

            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return false;

            _client.BaseAddress = uri;
            _client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            return true;
        }
        public void ClearDefaultHeaders()
        {
            _client.DefaultRequestHeaders.Clear();
        }
        public void AddDefaultHeader(string name, string value)
        {
            _client.DefaultRequestHeaders.TryAddWithoutValidation(name, value);
        }
        public T getJSON<T>(string path, int tries)
        {
            return send<T>(() => new HttpRequestMessage(HttpMethod.Get, path), tries);
        }
        public T postJSON<T>(string path, object body, int tries)
        {
            string json = JsonConvert.SerializeObject(body);
            return send<T>(() => new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") }, tries);
        }
        /// <summary>
        /// The last body as T, whatever its status; default when it is empty or not JSON.
        /// </summary>
        public T getContentJSON<T>()
        {
            if (string.IsNullOrWhiteSpace(_content))
                return default;

            try
            {
                return JsonConvert.DeserializeObject<T>(_content);
            }
            catch (JsonException)
            {
                return default;
            }
        }
        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Sends up to tries times while the request throws.
        /// </summary>
        private T send<T>(Func<HttpRequestMessage> request, int tries)
        {
            Response = null;
            _content = null;

            for (int i = 0; i < tries && Response == null; i++)
            {
                try
                {
                    HttpRequestMessage message = request();
                    onConsole?.Invoke($"{nameof(SOLNOTECHttp)} - {nameof(send)} {message.Method} {message.RequestUri}");

                    HttpResponseMessage response = _client.Send(message);
                    string content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    _content = RemoveCRLF ? content.Replace("\r", string.Empty).Replace("\n", string.Empty) : content;
                    Response = response;
                }
                catch (Exception e)
                {
                    onException?.Invoke($"{nameof(SOLNOTECHttp)} - {nameof(send)}", e);
                }
            }
            return getContentJSON<T>();
        }
    }
}
