// The desktop program. Its UI was written for a Blazor Hybrid window (a WebView host), which can't
// run on this platform (no MAUI or WebView2), so this start serves the same components with
// ASP.NET Core in interactive server mode on 127.0.0.1: open the address it prints in a browser.
using HRPayroll.Desktop;
using HRPayroll.Desktop.Components;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using HRPayroll.Infrastructure.Services;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework and MudBlazor files from the build output in every environment.
builder.WebHost.UseStaticWebAssets();
var dbPath = builder.Configuration["DbPath"];
var dataFolder = HRPayroll.Infrastructure.DependencyInjection.DataFolder(dbPath);

builder.Logging.AddProvider(new FileLoggerProvider(Path.Combine(dataFolder, "logs", "desktop.log")));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddDesktop(dbPath);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    await DatabaseSeeder.SeedAsync(scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>());

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
