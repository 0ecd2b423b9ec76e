/*
 * Registers the infrastructure services: it prepares the encrypted SQLite database file, then
 * reads sync and update settings straight from its CompanySettings table before any DbContext
 * exists. Those settings decide whether the sync client is registered and whether its save
 * interceptor is attached to the scoped DbContext. Repositories, domain services, the update
 * client and event publishing are then registered against the same connection string and app
 * version.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Repositories;
using HRPayroll.Infrastructure.Services;
using Quaverix.AppBridge;
using Quaverix.UpdateClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, string? dbPath = null, string appVariant = "desktop")
    {
        // Initialises the native SQLite provider; it has to run before any SqliteConnection below
        // is opened.
        SQLitePCL.Batteries_V2.Init();

        // Default DB path: LocalApplicationData/MassHR/masshr.db
        var path = dbPath ?? DefaultDbPath;

        var dir = Path.GetDirectoryName(path)!;
        // Creates the folder on first run so that the encryption step and the settings reads can
        // create or open the file.
        if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

        // ── Database Encryption ──
        var dbPassword = DatabaseEncryption.GetPassword();
        // Runs before the settings reads, which open the file through connection strings from the
        // same DatabaseEncryption builder.
        DatabaseEncryption.EnsureEncrypted(path, dbPassword);
        var encryptedConnStr = DatabaseEncryption.BuildConnectionString(path, false);

        Console.WriteLine($"[MassSync] DB path: {path} (exists: {File.Exists(path)})");

        // Read sync config straight from CompanySettings
        var (syncHubUrl, syncApiKey) = ReadSyncSettingsFromDb(path, dbPassword);
        // Sync needs both values. With a HubUrl but no ApiKey this is false, so no sync client is
        // registered and no interceptor is attached below.
        var syncEnabled = !string.IsNullOrEmpty(syncHubUrl) && !string.IsNullOrEmpty(syncApiKey);
        // A null result covers a missing file, a missing table, a missing key or any read error,
        // and each of these falls back to the built-in update server.
        var updateServerUrl = ReadSettingFromDb(path, "Update:ServerUrl", dbPassword) ?? "https://updates.quaverix.com";

        // Only the presence of the API key is logged, as "***" or "null", never its value.
        Console.WriteLine($"[MassSync] HubUrl: '{syncHubUrl}', ApiKey: '{(syncApiKey != null ? "***" : "null")}', Enabled: {syncEnabled}");

        // Get app version from VERSION file
        var appVersion = "1.0.0";
        var versionFile = Path.Combine(AppContext.BaseDirectory, "VERSION");
        // Trim drops a trailing newline from the file; without the file the version stays "1.0.0"
        // for both sync and update.
        if (File.Exists(versionFile)) appVersion = File.ReadAllText(versionFile).Trim();

        // Configure MassSync
        if (syncEnabled)
        {
            Console.WriteLine("[MassSync] Registering SyncClient -> " + syncHubUrl);
            services.AddQuaverixSyncClient(options =>
            {
                options.HubUrl = syncHubUrl!;
                options.ApiKey = syncApiKey!;
                options.AppVersion = appVersion;
                options.DatabasePath = path;
                options.DatabasePassword = dbPassword; // encrypted DB

                // The comparer makes the exclusions match table names in any letter case.
                options.ExcludedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                {
                    "__EFMigrationsHistory", "_SyncOutbox", "_SyncMeta"
                };

                // Preserve local Role on pull
                options.SkipFieldsOnPull = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                {
                    ["Users"] = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Role" },
                };

                options.SyncInterval = TimeSpan.FromMinutes(5);
                options.HeartbeatInterval = TimeSpan.FromSeconds(60);
            });
        }
        else
        {
            Console.WriteLine("[MassSync] Sync NOT enabled — no HubUrl/ApiKey configured.");
        }

        services.AddDbContext<HRPayrollDbContext>((sp, options) =>
        {
            options.UseSqlite(encryptedConnStr);
            if (syncEnabled)
            {
                // GetService yields null when the sync client did not register the interceptor,
                // and the context then saves without it.
                var interceptor = sp.GetService<Quaverix.SyncClient.Interceptors.SyncSaveChangesInterceptor>();
                if (interceptor != null)
                    options.AddInterceptors(interceptor);
            }
        }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        services.AddScoped(typeof(IRepository<>), typeof(BaseRepository<>));
        services.AddScoped<IUnitOfWork, UnitOfWork>();
        services.AddScoped<IEmployeeRepository, EmployeeRepository>();
        services.AddScoped<IPayrollRepository, PayrollRepository>();

        services.AddScoped<IDateTimeProvider, DateTimeProvider>();
        // A factory is used so the constructor can be chosen at resolve time: with a registered
        // ISessionStore the service gets the store, otherwise it uses its parameterless
        // constructor.
        services.AddScoped<ICurrentUserService>(sp =>
        {
            // Wire the shared session store when available
            var store = sp.GetService<HRPayroll.Application.Common.Interfaces.ISessionStore>();
            return store != null ? new CurrentUserService(store) : new CurrentUserService();
        });

        services.AddScoped<HRPayroll.Application.Services.IAuthenticationService, LocalAuthenticationService>();
        services.AddScoped<HRPayroll.Application.Services.IPayrollCalculationService, PayrollCalculationService>();
        services.AddScoped<IPdfGenerator, QuestPdfPayslipGenerator>();
        services.AddScoped<IImportExportService, ExcelImportExportService>();
        services.AddScoped<HRPayroll.Application.Services.ITaxFormService, TaxFormService>();
        services.AddScoped<HRPayroll.Application.Services.ILeaveService, LeaveService>();
        services.AddScoped<HRPayroll.Application.Services.IAttendanceService, AttendanceService>();
        services.AddScoped<HRPayroll.Application.Services.IPublicHolidayService, PublicHolidayService>();
        services.AddScoped<IDatabaseBackupService, DatabaseBackupService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IEmployeeCapService, EmployeeCapService>();

        services.AddQuaverixUpdateClient(options =>
        {
            options.ServerBaseUrl = updateServerUrl;
            options.CurrentVersion = appVersion;
            options.AppName = "MassHR";
            options.AppVariant = appVariant;
            options.Channel = "stable";
            options.PublicKeyPem = "";
        });

        // AppBridge integration event publishing
        services.AddAppBridge();
        services.AddScoped<IIntegrationEventPublisher, IntegrationEventPublisher>();

        return services;
    }

    /// <summary>
    /// For example, with a local application data folder of C:\Users\x\AppData\Local this is
    /// C:\Users\x\AppData\Local\MassHR\masshr.db.
    /// </summary>
    private static string DefaultDbPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MassHR", "masshr.db");

    /// <summary>
    /// The folder of the database file, where the programs keep the shared session file and their
    /// logs.
    /// </summary>
    public static string DataFolder(string? dbPath) => Path.GetDirectoryName(dbPath ?? DefaultDbPath)!;

    /// <summary>
    /// Returns the Value of one CompanySettings row, or null when the file or table is absent, no
    /// row matches, or any error occurs.
    /// </summary>
    private static string? ReadSettingFromDb(string dbPath, string key, string? password = null)
    {
        if (!File.Exists(dbPath)) return null;
        try
        {
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection(DatabaseEncryption.BuildConnectionString(dbPath, true));
            conn.Open();

            // Check if CompanySettings table exists (first-run safety)
            using var checkCmd = conn.CreateCommand();
            checkCmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='CompanySettings'";
            // ExecuteScalar gives null when no table of that name exists, as on a database that
            // has not been migrated yet.
            if (checkCmd.ExecuteScalar() == null) return null;

            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Value FROM CompanySettings WHERE Key = @key";
            cmd.Parameters.AddWithValue("@key", key);
            // The "as string" cast also turns a NULL column value into null, so the caller sees it
            // like a missing key.
            return cmd.ExecuteScalar() as string;
        }
        catch { return null; }
    }

    /// <summary>
    /// Reads both sync keys in one query; a key with no row stays null, and any exception returns
    /// both values as null, which leaves sync disabled.
    /// </summary>
    private static (string? HubUrl, string? ApiKey) ReadSyncSettingsFromDb(string dbPath, string? password = null)
    {
        if (!File.Exists(dbPath)) return (null, null);
        try
        {
            using var conn = new Microsoft.Data.Sqlite.SqliteConnection(DatabaseEncryption.BuildConnectionString(dbPath, true));
            conn.Open();

            using var checkCmd = conn.CreateCommand();
            checkCmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name='CompanySettings'";
            if (checkCmd.ExecuteScalar() == null) return (null, null);

            string? hubUrl = null, apiKey = null;
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Key, Value FROM CompanySettings WHERE Key IN ('MassSync:HubUrl', 'MassSync:ApiKey')";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var k = reader.GetString(0);
                // GetString throws on a NULL Value; the catch below then returns both values as
                // null.
                var v = reader.GetString(1);
                // If the same key appears more than once, the last row read wins.
                if (k == "MassSync:HubUrl") hubUrl = v;
                else if (k == "MassSync:ApiKey") apiKey = v;
            }
            return (hubUrl, apiKey);
        }
        catch { return (null, null); }
    }
}
