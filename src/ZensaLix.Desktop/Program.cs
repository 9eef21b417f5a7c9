/*
 * Starts the desktop app by building the dependency container, registering the global exception
 * handler, initializing the SQLite database, resetting startup server status, and then running the
 * main window's message loop. ConfigureServices registers each service it adds as a singleton, and
 * all repositories share one connection string for a database under %AppData%\ZensaLix.
 * LoadPersistentSettings copies saved runner settings into the RunnerOptions instance before that
 * instance is registered. The startup steps in Main run synchronously and in order, so the
 * database is initialized before the window opens.
 */
using ZensaLix.Application.Configuration;
using System.Text.Json;
using ZensaLix.Desktop.Bridge;
using ZensaLix.Application.Contracts;
using ZensaLix.Application.UseCases.CheckLicense;
using ZensaLix.Application.UseCases.ResetStartupServerStatus;
using ZensaLix.Domain.Repositories;
using ZensaLix.Infrastructure.Factories;
using ZensaLix.Infrastructure.Persistence;
using ZensaLix.Infrastructure.Runners;
using ZensaLix.Infrastructure.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZensaLix.Infrastructure.Logging;
using ZensaLix.Application.Services;
using ZensaLix.Application.UseCases.AddServer;
using ZensaLix.Application.UseCases.DeleteServer;
using ZensaLix.Application.UseCases.UpdateServer;
using ZensaLix.Application.UseCases.ToggleServerFavorite;
using ZensaLix.Application.UseCases.Tags;
using ZensaLix.Application.UseCases.License;
using ZensaLix.Application.UseCases.AdHocCheck;

namespace ZensaLix.Desktop;

/// <summary>
/// Main owns the container's lifetime, while ConfigureServices holds every registration except the
/// window itself.
/// </summary>
internal static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        // SetCompatibleTextRenderingDefault throws once a window has been created, so these
        // defaults are applied before anything else.
        ApplicationConfiguration.Initialize();

        var services = new ServiceCollection();

        ConfigureServices(services);
        // Registering the window in the container lets its constructor receive the
        // IDesktopBridgeDispatcher singleton.
        services.AddSingleton<MainWindow>();
        // The using declaration disposes the provider, and the singletons it created, only after
        // Application.Run returns when the window closes.
        using var provider = services.BuildServiceProvider();

        // The handler receives the same RollingFileLoggerProvider instance that feeds
        // ILoggerFactory, plus a logger under the category ZensaLix.Desktop.
        GlobalExceptionHandler.Register(
            provider.GetRequiredService<RollingFileLoggerProvider>(),
            provider.GetRequiredService<ILoggerFactory>().CreateLogger("ZensaLix.Desktop"));

        var initializer = provider.GetRequiredService<IDatabaseInitializer>();
        // Main is synchronous, so it blocks on the task; GetResult rethrows the original exception
        // rather than an AggregateException, and a failure ends startup before the window opens.
        initializer.InitializeAsync().GetAwaiter().GetResult();

        var resetStatusUseCase = provider.GetRequiredService<IResetStartupServerStatusUseCase>();
        // Runs only after database initialization has completed.
        resetStatusUseCase.ExecuteAsync().GetAwaiter().GetResult();

        // Run native WebView2 Desktop loop
        var mainWindow = provider.GetRequiredService<MainWindow>();
        // Blocks on the WinForms message loop until the main window closes.
        System.Windows.Forms.Application.Run(mainWindow);
    }

    internal static void ConfigureServices(IServiceCollection services)
    {
        // CreateDirectory does nothing if the folder already exists, so this is safe on every
        // launch.
        var dataDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ZensaLix");
        Directory.CreateDirectory(dataDir);

        var dbPath = Path.Combine(dataDir, "zensalix.db");
        // The initializer and every repository below share this one string, so they all point at
        // zensalix.db in the data folder.
        var connectionString = $"Data Source={dbPath};";

        // 0. Rolling file logs
        var loggerProvider = new RollingFileLoggerProvider();
        // The provider is created outside the container so that one instance is both resolvable
        // directly and added as a logging provider.
        services.AddSingleton(loggerProvider);
        services.AddLogging(logging => logging.AddProvider(loggerProvider));

        // 1. Database Persistence
        services.AddSingleton<IDatabaseInitializer>(_ => new SqliteDatabaseInitializer(connectionString));
        // Factory lambdas are needed because these constructors take the connection string; each
        // instance is built on first resolution and then reused.
        services.AddSingleton<ILicenseServerRepository>(_ => new SqliteLicenseServerRepository(connectionString));
        services.AddSingleton<ITagCatalogRepository>(_ => new SqliteTagCatalogRepository(connectionString));
        services.AddSingleton<IUserActivityLogRepository>(_ => new SqliteUserActivityLogRepository(connectionString));
        services.AddSingleton<IAdHocUsageRepository>(_ => new SqliteAdHocUsageRepository(connectionString));

        // 2. Core Options & Rules
        var options = new RunnerOptions();
        // Saved values are copied in before registration, so every consumer resolves this one
        // pre-filled instance.
        LoadPersistentSettings(options);
        services.AddSingleton(options);

        services.AddSingleton<ILicenseBinaryLocator, LicenseBinaryLocator>();
        services.AddSingleton<IBinaryIntegrityValidator, FlexNetBinaryValidator>();
        services.AddSingleton<ILicenseRunnerFactory, LicenseRunnerFactory>();
        services.AddSingleton<ILicenseParserFactory, LicenseParserFactory>();
        services.AddSingleton<IConfigFileService, ConfigFileService>();
        services.AddSingleton<IActivityAuditService, ActivityAuditService>();

        // 3. Use Cases
        services.AddSingleton<ICheckLicenseUseCase, CheckLicenseUseCase>();
        services.AddSingleton<IToggleServerFavoriteUseCase, ToggleServerFavoriteUseCase>();
        services.AddSingleton<IAddServerUseCase, AddServerUseCase>();
        services.AddSingleton<IDeleteServerUseCase, DeleteServerUseCase>();
        services.AddSingleton<IUpdateServerUseCase, UpdateServerUseCase>();
        services.AddSingleton<IResetStartupServerStatusUseCase, ResetStartupServerStatusUseCase>();
        services.AddSingleton<IGetTagCatalogUseCase, GetTagCatalogUseCase>();
        services.AddSingleton<IUpsertTagUseCase, UpsertTagUseCase>();
        services.AddSingleton<IRenameTagUseCase, RenameTagUseCase>();
        services.AddSingleton<IUpdateTagColorUseCase, UpdateTagColorUseCase>();
        services.AddSingleton<IDeleteTagUseCase, DeleteTagUseCase>();

        // Technical Licensing Enforcement
        services.AddSingleton<IHardwareFingerprintGenerator, WindowsHardwareFingerprintGenerator>();
        services.AddSingleton<ILicenseVerificationService, RsaLicenseVerificationService>();
        services.AddSingleton<ILicenseStorageService, FileLicenseStorageService>();
        services.AddSingleton<IGetLicenseStatusUseCase, GetLicenseStatusUseCase>();
        services.AddSingleton<IActivateLicenseUseCase, ActivateLicenseUseCase>();
        services.AddSingleton<IRemoveLicenseUseCase, RemoveLicenseUseCase>();
        services.AddSingleton<ILicenseStateProvider, LicenseStateProvider>();

        // Dynamic server quota enforcement service
        services.AddSingleton<IServerQuotaService, ServerQuotaService>();

        // Ad-hoc checks and their quota
        services.AddSingleton<IAdHocQuotaService, AdHocQuotaService>();
        services.AddSingleton<IAdHocCheckUseCase, AdHocCheckUseCase>();

        // Auto-updater
        services.AddSingleton<HttpClient>();
        // Any service that takes an HttpClient receives the single instance registered just above.
        services.AddSingleton<IAutoUpdaterService, AutoUpdaterService>();

        // 4. Bridge + App Host
        services.AddSingleton<IDesktopBridgeDispatcher, DesktopBridgeDispatcher>();
    }

    /// <summary>
    /// Copies saved values onto the given options; if the file is missing, unreadable or not valid
    /// JSON, the options keep their constructor defaults.
    /// </summary>
    private static void LoadPersistentSettings(RunnerOptions runnerOptions)
    {
        try
        {
            // This is the same %AppData%\ZensaLix folder that ConfigureServices creates; the file
            // is only read here.
            var configPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ZensaLix",
                "settings.json");

            if (File.Exists(configPath))
            {
                var json = File.ReadAllText(configPath, System.Text.Encoding.UTF8);
                // A file containing only the JSON literal null deserializes to null, which the
                // check below skips.
                var savedOptions = JsonSerializer.Deserialize(json, DesktopBridgeJsonContext.Default.RunnerOptions);

                if (savedOptions is not null)
                {
                    // Only these four properties are copied; any other RunnerOptions member keeps
                    // its default even if the file contains it.
                    runnerOptions.DefaultTimeout = savedOptions.DefaultTimeout;
                    runnerOptions.EnableTimeout = savedOptions.EnableTimeout;
                    runnerOptions.ConfiguredLmutilPath = savedOptions.ConfiguredLmutilPath;
                    runnerOptions.ExpirationAlertDays = savedOptions.ExpirationAlertDays;
                }
            }
        }
        catch (Exception)
        {
            // Unreadable settings fall back to the defaults.
        }
    }
}
