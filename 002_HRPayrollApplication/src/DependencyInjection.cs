/*
 * Registers the application layer with dependency injection: MediatR handlers found in this
 * assembly, plus the five payroll calculation services, each scoped so one instance serves a whole
 * request scope.
 */
using HRPayroll.Application.Services;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Application;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // Scanning this assembly picks up MediatR handlers declared beside this class, so new
        // handlers need no registration line here.
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(typeof(DependencyInjection).Assembly));

        services.AddScoped<ICpfCalculationService, CpfCalculationService>();
        services.AddScoped<ISdlCalculationService, SdlCalculationService>();
        services.AddScoped<ISelfHelpGroupService, SelfHelpGroupService>();
        services.AddScoped<IOvertimeCalculationService, OvertimeCalculationService>();
        services.AddScoped<ILeaveCalculationService, LeaveCalculationService>();

        return services;
    }
}
