using HRPayroll.Application;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Infrastructure;
using HRPayroll.Infrastructure.Services;
using MudBlazor.Services;

namespace HRPayroll.Web;

/// <summary>
/// The web program's services: the shared layers, MudBlazor and the shared session store.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddWeb(this IServiceCollection services, string? dbPath)
    {
        services.AddMudServices();
        services.AddApplication();
        services.AddInfrastructure(dbPath, "web");
        services.AddSingleton<ISessionStore>(new SessionStore(Path.Combine(Infrastructure.DependencyInjection.DataFolder(dbPath), "session.json")));
        return services;
    }
}
