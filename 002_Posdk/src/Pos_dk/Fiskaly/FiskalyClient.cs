// HTTP client of the fiscal signing (SIGN DE v2) API with the operations FiskalyAPI.cs calls; written in
// the style of the generated files next to this one. Callers set BaseUrl from GlobalInfo.FiskalySetting.
namespace Pos_dk.Fiskaly
{
    using System = global::System;

    #pragma warning disable // Disable all warnings

    public partial class FiskalyClient
    {
        /// <summary>
        /// Supplied by the caller and never disposed here, so one HttpClient can serve many
        /// FiskalyClient instances.
        /// </summary>
        private System.Net.Http.HttpClient _httpClient;

        public FiskalyClient(System.Net.Http.HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// With the default "", BuildUrl yields a bare path and a relative Uri, which HttpClient
        /// only accepts when it has a BaseAddress; otherwise SendAsync throws
        /// InvalidOperationException.
        /// </summary>
        public string BaseUrl { get; set; } = "";

        /// <summary>Authenticate an API key and secret</summary>
        public virtual async System.Threading.Tasks.Task<Response> AuthenticateApiAsync(ApiKeyAuthentication body, System.Threading.CancellationToken cancellationToken = default)
        {
            // Checked before any network work. The same guard stands in every method with a typed
            // body except LogoutAdminAsync.
            if (body == null)
                throw new System.ArgumentNullException("body");

            // POST /auth; the returned text becomes a Response, whose Access_token is required.
            var responseData_ = await SendAsync("POST", "/auth", body, cancellationToken).ConfigureAwait(false);
            return Deserialize<Response>(responseData_);
        }

        /// <summary>Create TSS</summary>
        public virtual async System.Threading.Tasks.Task<Response12> CreateTssAsync(Body2 body, System.Guid tss_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            // PUT to a caller-chosen TSS id, so the caller picks the id and the server creates the
            // TSS under it.
            var responseData_ = await SendAsync("PUT", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()), body, cancellationToken).ConfigureAwait(false);
            return Deserialize<Response12>(responseData_);
        }

        /// <summary>Update TSS</summary>
        public virtual async System.Threading.Tasks.Task<Response19> UpdateTssAsync(Body3 body, System.Guid tss_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            // PATCH on the same path as creation, with Body3 giving the new state.
            var responseData_ = await SendAsync("PATCH", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()), body, cancellationToken).ConfigureAwait(false);
            return Deserialize<Response19>(responseData_);
        }

        /// <summary>Authenticate admin</summary>
        public virtual async System.Threading.Tasks.Task AuthenticateAdminAsync(Body body, System.Guid tss_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            // The response text is discarded; only the status code decides success, and any
            // non-2xx status becomes an ApiException.
            await SendAsync("POST", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/admin/auth", body, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Change admin PIN</summary>
        public virtual async System.Threading.Tasks.Task ChangeAdminPinAsync(Body4 body, System.Guid tss_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            await SendAsync("PATCH", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/admin", body, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Logout admin</summary>
        public virtual async System.Threading.Tasks.Task LogoutAdminAsync(object body, System.Guid tss_id, System.Threading.CancellationToken cancellationToken = default)
        {
            // A null body is replaced by new object(), which serializes to {}, so the POST always
            // carries a JSON body.
            await SendAsync("POST", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/admin/logout", body ?? new object(), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>Create client</summary>
        public virtual async System.Threading.Tasks.Task<Response31> CreateClientAsync(Body5 body, System.Guid tss_id, System.Guid client_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            // PUT under both ids; the client id is chosen by the caller, as with CreateTssAsync.
            var responseData_ = await SendAsync("PUT", "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/client/" + System.Uri.EscapeDataString(client_id.ToString()), body, cancellationToken).ConfigureAwait(false);
            return Deserialize<Response31>(responseData_);
        }

        /// <summary>Upsert transaction</summary>
        /// <param name="tx_revision">Revision of the transaction; starts with 1 and goes up by one with each update.</param>
        public virtual async System.Threading.Tasks.Task<Response66> UpsertTransactionAsync(long tx_revision, Body7 body, System.Guid tss_id, System.Guid tx_id, System.Threading.CancellationToken cancellationToken = default)
        {
            if (body == null)
                throw new System.ArgumentNullException("body");

            // The revision is formatted with InvariantCulture so the query holds plain digits; for
            // example, revision 3 ends the URL with "?tx_revision=3".
            var url_ = "/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/tx/" + System.Uri.EscapeDataString(tx_id.ToString())
                + "?tx_revision=" + System.Uri.EscapeDataString(tx_revision.ToString(System.Globalization.CultureInfo.InvariantCulture));
            var responseData_ = await SendAsync("PUT", url_, body, cancellationToken).ConfigureAwait(false);
            return Deserialize<Response66>(responseData_);
        }

        /// <summary>Retrieve the file (TAR) of an export</summary>
        public virtual async System.Threading.Tasks.Task<FileResponse> RetrieveExportFileAsync(System.Guid tss_id, System.Guid export_id, System.Threading.CancellationToken cancellationToken = default)
        {
            // Built by hand instead of going through SendAsync, because the answer is a binary
            // stream to pass on, not JSON text to deserialize.
            var request_ = new System.Net.Http.HttpRequestMessage();
            request_.Method = new System.Net.Http.HttpMethod("GET");
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/octet-stream"));
            request_.RequestUri = new System.Uri(BuildUrl("/tss/" + System.Uri.EscapeDataString(tss_id.ToString()) + "/export/" + System.Uri.EscapeDataString(export_id.ToString()) + "/file"), System.UriKind.RelativeOrAbsolute);

            // ResponseHeadersRead returns once the headers arrive, so the file is streamed rather
            // than buffered whole.
            var response_ = await _httpClient.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var status_ = (int)response_.StatusCode;
            // On 200 or 206 neither the request nor the response is disposed, because the stream
            // returned depends on the open response; whoever reads FileResponse.Stream must
            // dispose it.
            if (status_ == 200 || status_ == 206)
            {
                // With no content, Stream.Null is handed back, so callers get an empty stream
                // rather than null.
                var responseStream_ = response_.Content == null ? System.IO.Stream.Null : await response_.Content.ReadAsStreamAsync().ConfigureAwait(false);
                return new FileResponse(responseStream_);
            }

            // Any other status reads the error text into an ApiException; the finally block
            // disposes both messages as the exception leaves.
            try
            {
                var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, null);
            }
            finally
            {
                response_.Dispose();
                request_.Dispose();
            }
        }

        private string BuildUrl(string path)
        {
            // Trailing slashes are trimmed so that a BaseUrl ending in '/' joined with "/tss/..."
            // gets one slash, not two. A null BaseUrl gives the bare path.
            return (BaseUrl != null ? BaseUrl.TrimEnd('/') : "") + path;
        }

        /// <summary>Sends the body as JSON and gives back the text of a successful response.</summary>
        private async System.Threading.Tasks.Task<string> SendAsync(string method, string path, object body, System.Threading.CancellationToken cancellationToken)
        {
            using (var request_ = new System.Net.Http.HttpRequestMessage())
            {
                // Required members are checked here: a missing required value throws a
                // JsonSerializationException before anything is sent.
                var json_ = Newtonsoft.Json.JsonConvert.SerializeObject(body);
                var content_ = new System.Net.Http.StringContent(json_);
                // Replaces StringContent's default text/plain header; the body itself stays UTF-8
                // encoded.
                content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
                request_.Method = new System.Net.Http.HttpMethod(method);
                request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                request_.RequestUri = new System.Uri(BuildUrl(path), System.UriKind.RelativeOrAbsolute);

                // The using block disposes the response once its text has been read, on both the
                // success and the error path.
                using (var response_ = await _httpClient.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    var status_ = (int)response_.StatusCode;
                    // The body is read before the status check so that the server's error text
                    // ends up inside the ApiException.
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Every 2xx status counts as success. A 2xx with an empty body gives "", which
                    // Deserialize reads as null and rejects with ApiException for the typed calls.
                    if (status_ >= 200 && status_ < 300)
                    {
                        return responseData_;
                    }
                    throw new ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, null);
                }
            }
        }

        /// <summary>
        /// Both exceptions here report status 200 whatever 2xx code actually came back, since the
        /// real status is not passed in.
        /// </summary>
        private T Deserialize<T>(string responseText)
        {
            try
            {
                var typedBody = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(responseText);
                // Catches a body that deserializes to null, such as the text "null" or an empty
                // string.
                if (typedBody == null)
                {
                    throw new ApiException("Response was null which was not expected.", 200, responseText, null);
                }
                return typedBody;
            }
            catch (Newtonsoft.Json.JsonException exception)
            {
                var message = "Could not deserialize the response body string as " + typeof(T).FullName + ".";
                throw new ApiException(message, 200, responseText, exception);
            }
        }
    }

    public partial class FileResponse
    {
        public System.IO.Stream Stream { get; private set; }

        public FileResponse(System.IO.Stream stream)
        {
            Stream = stream;
        }
    }

    public partial class ApiException : System.Exception
    {
        /// <summary>
        /// The status and the raw response are appended to the message; a null response is shown as
        /// "(null)".
        /// </summary>
        public ApiException(string message, int statusCode, string response, System.Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response ?? "(null)"), innerException)
        {
        }
    }
}
#pragma warning restore  // Enable all warnings
