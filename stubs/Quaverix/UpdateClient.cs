// Stand-in for Quaverix.UpdateClient: the update check and the licence check.
// - The update check does the real work: GET {ServerBaseUrl}/{AppName}/{AppVariant}/{Channel}/manifest.json
//   and offer the manifest when its Version is newer than CurrentVersion.
// - The licence server can't be had, so ValidateAsync always refuses.
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Quaverix.UpdateClient.Models;

namespace Quaverix.UpdateClient
{
    public class UpdateClientOptions
    {
        public string ServerBaseUrl { get; set; } = "";
        public string CurrentVersion { get; set; } = "1.0.0";
        public string AppName { get; set; } = "";
        public string AppVariant { get; set; } = "";
        public string Channel { get; set; } = "stable";
        public string PublicKeyPem { get; set; } = "";
    }

    public interface IUpdateService
    {
        /// <summary>
        /// The newer release's manifest, or null when this version is current.
        /// </summary>
        Task<UpdateManifest?> CheckForUpdateAsync(CancellationToken ct = default);
    }

    public interface ILicenseService
    {
        Task<LicenseResult> ValidateAsync(CancellationToken ct = default);
    }

    public class UpdateService(UpdateClientOptions options) : IUpdateService
    {
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

        public async Task<UpdateManifest?> CheckForUpdateAsync(CancellationToken ct = default)
        {
            var url = $"{options.ServerBaseUrl.TrimEnd('/')}/{options.AppName}/{options.AppVariant}/{options.Channel}/manifest.json";
            var manifest = await Http.GetFromJsonAsync<UpdateManifest>(url, ct);
            if (manifest is null || !Version.TryParse(manifest.Version, out var offered)) return null;
            return Version.TryParse(options.CurrentVersion, out var current) && offered > current ? manifest : null;
        }
    }

    /// <summary>
    /// The licence server is out of reach: every validation is refused.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        public Task<LicenseResult> ValidateAsync(CancellationToken ct = default)
            => Task.FromResult(new LicenseResult { Valid = false, MaxEmployees = 0, Message = "No licence could be validated." });
    }

    public static class UpdateClientServiceCollectionExtensions
    {
        public static IServiceCollection AddQuaverixUpdateClient(this IServiceCollection services, Action<UpdateClientOptions> configure)
        {
            var options = new UpdateClientOptions();
            configure(options);
            services.AddSingleton(options);
            services.AddSingleton<IUpdateService, UpdateService>();
            services.AddSingleton<ILicenseService, LicenseService>();
            return services;
        }
    }
}

namespace Quaverix.UpdateClient.Models
{
    public class UpdateManifest
    {
        public string Version { get; set; } = "";
        public bool ForceUpdate { get; set; }
    }

    public class LicenseResult
    {
        public bool Valid { get; set; }
        public bool IsOffline { get; set; }
        public int GraceDaysRemaining { get; set; }
        public int MaxEmployees { get; set; }
        public string? Message { get; set; }
    }
}
