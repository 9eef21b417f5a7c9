using System.Text.Json;
using ZensaLix.Desktop.Bridge;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace ZensaLix.Desktop;

/// <summary>
/// Form that hosts WebView2, serves the Angular bundle and hands each bridge message to the
/// dispatcher.
/// </summary>
public sealed class MainWindow : Form
{
    private readonly IDesktopBridgeDispatcher _dispatcher;
    private WebView2 _webView = null!;
    private readonly CancellationTokenSource _windowCts = new();

    public MainWindow(IDesktopBridgeDispatcher dispatcher)
    {
        _dispatcher = dispatcher;

        // Versions — découplé de toute donnée métier : pure présentation.
        // La version réelle vient d'Assembly.GetName().Version.
        var asmVersion = typeof(MainWindow).Assembly.GetName().Version?.ToString(3) ?? "1.1.0";
        Text = $"ZensaLix Desktop v{asmVersion}";
        StartPosition = FormStartPosition.CenterScreen;
        Width = 1360;
        Height = 860;
        MinimumSize = new System.Drawing.Size(1024, 640);

        // Icône de barre de titre/tâches : cherchée à côté de l'.exe.
        var exeDir = AppDomain.CurrentDomain.BaseDirectory;
        var iconPath = Path.Combine(exeDir, "app.ico");
        if (File.Exists(iconPath))
        {
            try { Icon = new System.Drawing.Icon(iconPath); } catch { /* asset optionnel : ignore en silence */ }
        }

        InitializeComponent();
    }

    private void InitializeComponent()
    {
        _webView = new WebView2 { Dock = DockStyle.Fill };
        Controls.Add(_webView);
    }

    /// <summary>
    /// This is async void, so everything after base.OnLoad stays inside the try. An escaping
    /// exception would otherwise reach the UI thread unhandled.
    /// </summary>
    protected override async void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        if (_webView is null) return;

        try
        {
            var userDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ZensaLix",
                "WebView2Data");
            Directory.CreateDirectory(userDataFolder);

            var environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await _webView.EnsureCoreWebView2Async(environment);

            _webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            _webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;

            var distPath = ResolveAngularDistDirectory();

            if (Directory.Exists(distPath) && File.Exists(Path.Combine(distPath, "index.html")))
            {
                // The virtual host serves the bundle over https with a fixed origin instead of
                // file URLs.
                _webView.CoreWebView2.SetVirtualHostNameToFolderMapping(
                    "app.zensalix.local",
                    distPath,
                    CoreWebView2HostResourceAccessKind.Allow);
                // The handler is attached only when the bundle is served. The help page never gets
                // a bridge.
                _webView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;
                _webView.CoreWebView2.Navigate("https://app.zensalix.local/index.html");
            }
            else
            {
                // Reached when no candidate holds an index.html. distPath is then the full path of
                // the second candidate.
                var helpHtml = $@"
                    <html>
                    <body style='font-family:sans-serif;background:#0f172a;color:#f8fafc;display:flex;align-items:center;justify-content:center;height:100vh;margin:0;'>
                        <div style='text-align:center;max-width:540px;padding:24px;border:1px solid #334155;border-radius:12px;background:#1e293b;'>
                            <h2 style='color:#38bdf8;margin-top:0;'>ZensaLix UI Bundle Required</h2>
                            <p style='color:#94a3b8;font-size:14px;line-height:1.5;'>The Angular frontend distribution was not found at:</p>
                            <code style='display:block;background:#0f172a;padding:8px;border-radius:6px;font-size:12px;color:#cbd5e1;word-break:break-all;'>{distPath}</code>
                            <p style='color:#94a3b8;font-size:13px;margin-top:16px;'>Please run <code style='color:#facc15;'>npm run build</code> inside <code style='color:#facc15;'>src/ZensaLix.UI</code> and restart the application.</p>
                        </div>
                    </body>
                    </html>";
                _webView.NavigateToString(helpHtml);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                $"Failed to initialize WebView2 host environment:\n\n{ex.Message}\n\nPlease ensure Microsoft Edge WebView2 Runtime is installed.",
                "ZensaLix — Initialization Error",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Also async void, so every failure is caught here. A message that does not parse into a
    /// BridgeRequest is dropped with no reply, because there is no request id to answer.
    /// </summary>
    private async void OnWebMessageReceived(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        BridgeRequest? request = null;

        try
        {
            string? jsonPayload = null;

            // 1. Microsoft's own marshaler for string-shaped web messages — correct
            //    whether the UI posted a JSON string or a JSON object.
            try
            {
                // This throws when the posted message is not a string. That case falls through to
                // WebMessageAsJson.
                jsonPayload = e.TryGetWebMessageAsString();
            }
            catch
            {
                jsonPayload = null;
            }

            // 2. Defensive fallback on the exact serialized message the WebView2
            //    runtime captured — normally a JSON string literal.
            if (string.IsNullOrWhiteSpace(jsonPayload))
            {
                jsonPayload = e.WebMessageAsJson;
            }

            if (!string.IsNullOrWhiteSpace(jsonPayload))
            {
                request = JsonSerializer.Deserialize<BridgeRequest>(jsonPayload, DesktopBridgeJsonContext.Default.BridgeRequest);
            }
        }
        catch (Exception)
        {
            // Ignore malformed IPC crossing messages
            return;
        }

        if (request is null)
        {
            return;
        }

        try
        {
            var response = await _dispatcher.DispatchAsync(request, _windowCts.Token);
            var responseJson = JsonSerializer.Serialize(response, DesktopBridgeJsonContext.Default.BridgeResponse);

            PostWebMessageToWebView(responseJson);
        }
        catch (Exception ex)
        {
            // Dispatch failures, including cancellation on close, are answered under the same
            // request id as a success would be.
            var failResponse = BridgeResponse.Fail(request.Id, "Desktop.BridgeException", ex.Message);
            var failJson = JsonSerializer.Serialize(failResponse, DesktopBridgeJsonContext.Default.BridgeResponse);
            PostWebMessageToWebView(failJson);
        }
    }

    private void PostWebMessageToWebView(string json)
    {
        // Guard against state disposal before marshaling onto the WinForms thread.
        if (IsDisposed || _webView is null || _webView.IsDisposed)
        {
            return;
        }

        // CoreWebView2 must be used on the UI thread. Calls from any other thread are re-queued,
        // and the re-run repeats the disposal checks.
        if (InvokeRequired)
        {
            try
            {
                BeginInvoke(new Action(() => PostWebMessageToWebView(json)));
            }
            catch (ObjectDisposedException)
            {
                // Handle resides on a dead native control boundary.
            }
            catch (InvalidOperationException)
            {
                // Marshaling denied because the window handle is gone.
            }
            return;
        }

        try
        {
            // CoreWebView2 can be transiently null during initialization
            // handshakes or engine teardown. A dropped post is tolerable.
            if (_webView.CoreWebView2 is not null)
            {
                _webView.CoreWebView2.PostWebMessageAsJson(json);
            }
        }
        catch (Exception)
        {
            // Transient post failures are suppressed so we never crash the
            // native message pump on a dead CoreWebView2.
        }
    }

    /// <summary>
    /// Returns the first candidate that holds an index.html. If none does, it returns the
    /// executable-relative dev path so the help page shows where the build is expected.
    /// </summary>
    private static string ResolveAngularDistDirectory()
    {
        var exeDir = AppDomain.CurrentDomain.BaseDirectory;

        // Candidats : bundle publié sous wwwroot/, puis emplacements de développement.
        var candidates = new[]
        {
            // Publication / bundle deployment alongside the .exe (racine)
            Path.Combine(exeDir, "wwwroot"),

            // Debug dev relatif à l'exécutable
            Path.Combine(exeDir, "..", "..", "..", "..", "ZensaLix.UI", "dist", "ZensaLix.UI", "browser"),

            // Dist copié à côté de l'exécutable
            Path.Combine(exeDir, "dist", "ZensaLix.UI", "browser"),

            // Debug dev relatif au repo
            Path.Combine(exeDir, "..", "..", "..", "src", "ZensaLix.UI", "dist", "ZensaLix.UI", "browser"),

            // dotnet run from the repository root
            Path.Combine(Directory.GetCurrentDirectory(), "src", "ZensaLix.UI", "dist", "ZensaLix.UI", "browser"),
        };

        foreach (var candidate in candidates)
        {
            // GetFullPath collapses the .. segments. E.g. from
            // src\ZensaLix.Desktop\bin\Debug\<tfm>\, four levels up reach src\, then
            // ZensaLix.UI\dist\ZensaLix.UI\browser.
            var full = Path.GetFullPath(candidate);
            if (Directory.Exists(full) && File.Exists(Path.Combine(full, "index.html")))
            {
                return full;
            }
        }

        return Path.GetFullPath(candidates[1]);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Cancels the token given to every dispatch so in-flight bridge work can stop.
        _windowCts.Cancel();
        _windowCts.Dispose();
        base.OnFormClosing(e);
    }
}
