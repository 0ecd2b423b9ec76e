// The web program: a Blazor Web App in interactive server mode. It shares the database and the
// signed-in session of the desktop program on this machine, and works in that session's company.
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using HRPayroll.Infrastructure.Services;
using HRPayroll.Web;
using HRPayroll.Web.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework and MudBlazor files from the build output in every environment.
builder.WebHost.UseStaticWebAssets();
var dbPath = builder.Configuration["DbPath"];
var dataFolder = HRPayroll.Infrastructure.DependencyInjection.DataFolder(dbPath);

builder.Logging.AddProvider(new FileLoggerProvider(Path.Combine(dataFolder, "logs", "web.log")));
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddWeb(dbPath);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
    await DatabaseSeeder.SeedAsync(scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>());

app.UseStatusCodePagesWithReExecute("/not-found", createScopeForStatusCodePages: true);
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
