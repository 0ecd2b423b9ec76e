using HRPayroll.Application;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Desktop.Auth;
using HRPayroll.Infrastructure;
using HRPayroll.Infrastructure.Services;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor.Services;

namespace HRPayroll.Desktop;

/// <summary>
/// The desktop program's services: the shared layers, MudBlazor, the shared session store and the
/// authentication state built from the current user.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddDesktop(this IServiceCollection services, string? dbPath)
    {
        services.AddMudServices();
        services.AddApplication();
        services.AddInfrastructure(dbPath, "desktop");
        services.AddSingleton<ISessionStore>(new SessionStore(Path.Combine(Infrastructure.DependencyInjection.DataFolder(dbPath), "session.json")));
        services.AddScoped<LocalAuthenticationStateProvider>();
        services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<LocalAuthenticationStateProvider>());
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        return services;
    }
}
