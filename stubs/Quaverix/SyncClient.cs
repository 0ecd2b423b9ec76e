// Stand-in for Quaverix.SyncClient, which copies the local database to a sync hub. The hub is a
// server that can't be had here, so the interceptor passes every save through unchanged.
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Quaverix.SyncClient
{
    public class SyncClientOptions
    {
        public string HubUrl { get; set; } = "";
        public string ApiKey { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string DatabasePath { get; set; } = "";
        public string? DatabasePassword { get; set; }
        public HashSet<string> ExcludedTables { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, HashSet<string>> SkipFieldsOnPull { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public TimeSpan SyncInterval { get; set; } = TimeSpan.FromMinutes(5);
        public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(60);
    }

}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SyncClientServiceCollectionExtensions
    {
        public static IServiceCollection AddQuaverixSyncClient(this IServiceCollection services, Action<Quaverix.SyncClient.SyncClientOptions> configure)
        {
            var options = new Quaverix.SyncClient.SyncClientOptions();
            configure(options);
            services.AddSingleton(options);
            services.AddSingleton<Quaverix.SyncClient.Interceptors.SyncSaveChangesInterceptor>();
            return services;
        }
    }
}

namespace Quaverix.SyncClient.Interceptors
{
    /// <summary>
    /// Pass-through: saves go to the local database only.
    /// </summary>
    public class SyncSaveChangesInterceptor : SaveChangesInterceptor
    {
    }
}
