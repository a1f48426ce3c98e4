// Stand-in for the Android WebView renderer: answers EvaluateJavaScriptAsync and navigation as the
// payment services' stand-ins decide.
// A URL source is loaded only when it is on this machine (the settings point the payment services
// here): redirects raise Navigating for their target without following it, other hosts fail.
// PayLike's card form (an HTML source with getres()) is "filled in" with a test card and sent to
// the PayLike stand-in ({GARLADOR_PAYLIKE}/payments), whose answer getres() then returns.
using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Android
{
    public static class WebViewStandIn
    {
        // The card the user types into the card form.
        const string CardNumber = "4111111111111111";
        const string CardExpiry = "12/30";
        const string CardCode = "123";
        const string FormOpen = "{\"error\":null,\"result\":null}";

        static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        static readonly ConditionalWeakTable<WebView, Browser> Browsers = new ConditionalWeakTable<WebView, Browser>();

        // Called by the platform stand-in for every WebView of a page or popup that is shown.
        public static void Attach(Xamarin.Forms.WebView webView)
        {
            if (!Browsers.TryGetValue(webView, out _))
                Browsers.Add(webView, new Browser(webView));
        }

        static bool IsThisMachine(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsLoopback
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        // What one WebView shows: the page loaded from its Source and the card form's state.
        sealed class Browser
        {
            readonly WebView _view;
            string _html;
            Task<string> _payment;

            public Browser(WebView view)
            {
                _view = view;
                ((IWebViewController)view).EvaluateJavaScriptRequested += Evaluate;
                view.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == WebView.SourceProperty.PropertyName)
                        Load();
                };
                Load();
            }

            void Load()
            {
                _html = null;
                _payment = null;
                if (_view.Source is HtmlWebViewSource html)
                    _html = html.Html;
                else if (_view.Source is UrlWebViewSource url && !string.IsNullOrEmpty(url.Url))
                    Task.Run(() => Navigate(url.Url));
            }

            async Task Navigate(string url)
            {
                // A redirect is a new navigation; a page that keeps redirecting is cut off.
                for (int hops = 0; url != null && hops < 10; hops++)
                {
                    var source = new UrlWebViewSource { Url = url };
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
                    await Device.InvokeOnMainThreadAsync(() => ((IWebViewController)_view).SendNavigating(navigating));
                    if (navigating.Cancel)
                        return;

                    string next = null;
                    var result = WebNavigationResult.Failure;
                    if (IsThisMachine(url))
                    {
                        try
                        {
                            using (var response = await Http.GetAsync(url))
                            {
                                int status = (int)response.StatusCode;
                                if (status >= 300 && status < 400 && response.Headers.Location != null)
                                    next = new Uri(new Uri(url), response.Headers.Location).ToString();
                                else if (response.IsSuccessStatusCode)
                                {
                                    _html = await response.Content.ReadAsStringAsync();
                                    result = WebNavigationResult.Success;
                                }
                            }
                        }
                        catch (HttpRequestException)
                        {
                        }
                    }
                    if (next == null)
                    {
                        var navigated = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result);
                        await Device.InvokeOnMainThreadAsync(() => ((IWebViewController)_view).SendNavigated(navigated));
                    }
                    url = next;
                }
            }

            Task<string> Evaluate(string script)
            {
                // Only the card form's getres() is known; any other script, or a page without it,
                // evaluates to null as an undefined function would.
                if (script.Trim() != "getres()" || _html == null || !_html.Contains("getres"))
                    return Task.FromResult<string>(null);
                // The first poll is the user filling in the card and pressing pay; until the
                // PayLike stand-in answers, the form is still open.
                if (_payment == null)
                    _payment = Pay(_html);
                return _payment.IsCompleted ? _payment : Task.FromResult(FormOpen);
            }

            static async Task<string> Pay(string html)
            {
                var body = new JsonObject
                {
                    ["key"] = Value(html, "key"),
                    ["currency"] = Value(html, "currency"),
                    ["amount"] = long.TryParse(Value(html, "amount"), out long amount) ? amount : 0,
                    ["custom"] = new JsonObject { ["orderId"] = Value(html, "orderId") },
                    ["card"] = new JsonObject { ["number"] = CardNumber, ["expiry"] = CardExpiry, ["code"] = CardCode }
                };
                string baseUrl = Environment.GetEnvironmentVariable("GARLADOR_PAYLIKE");
                if (!IsThisMachine(baseUrl))
                    return Failed("network");
                try
                {
                    var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
                    using (var response = await Http.PostAsync(baseUrl.TrimEnd('/') + "/payments", content))
                    {
                        if (!response.IsSuccessStatusCode)
                            return Failed(((int)response.StatusCode).ToString());
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                catch (HttpRequestException ex)
                {
                    return Failed(ex.Message);
                }
            }

            static string Failed(string error)
            {
                return new JsonObject { ["error"] = error, ["result"] = null }.ToJsonString();
            }

            // The value of a JS property `name: 'value'` / `"name": value` in the page.
            static string Value(string html, string name)
            {
                var m = Regex.Match(html, "[\"']?\\b" + name + "[\"']?\\s*:\\s*[\"']?([^\"',}\\s]*)");
                return m.Success ? m.Groups[1].Value : "";
            }
        }
    }
}
