using AngleSharp.Dom;
using Bunit;
using HRPayroll.Desktop;
using HRPayroll.Web;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Infrastructure.Persistence.Seed;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace HRPayroll.Tests;

/// <summary>
/// Renders components with a program's own registrations (AddDesktop or AddWeb) on a new database
/// in a temporary folder; a second context on the same folder stands for the other program.
/// </summary>
public sealed class ProgramContext : BunitContext
{
    private readonly bool _ownsFolder;

    public string Folder { get; }

    public static ProgramContext Desktop(string? folder = null, Action<IServiceCollection>? configure = null)
        => new((services, dbPath) => { services.AddDesktop(dbPath); configure?.Invoke(services); }, folder);
    public static ProgramContext Web(string? folder = null) => new((services, dbPath) => services.AddWeb(dbPath), folder);

    private ProgramContext(Action<IServiceCollection, string> register, string? folder)
    {
        // Room for a loaded CI machine: the database work behind a click is real.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        _ownsFolder = folder is null;
        Folder = folder ?? Directory.CreateTempSubdirectory("hrpayroll-ui-").FullName;
        Services.AddLogging();
        // bUnit registers placeholder authorization services first; the program's own take their place.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        register(Services, Path.Combine(Folder, "masshr.db"));
        JSInterop.Mode = JSRuntimeMode.Loose;
        DatabaseSeeder.SeedAsync(Get<HRPayrollDbContext>()).GetAwaiter().GetResult();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string CurrentPath => new Uri(Get<NavigationManager>().Uri).AbsolutePath;

    /// <summary>
    /// Found and triggered in one dispatch, so no render falls between the two.
    /// </summary>
    public static void Fill<T>(IRenderedComponent<T> cut, string label, string value) where T : IComponent
        => cut.InvokeAsync(() => cut.FindAll("div.mud-input-control").First(c => c.QuerySelector("label")?.TextContent == label).QuerySelector("input")!.Change(value)).GetAwaiter().GetResult();

    public static void Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click()).GetAwaiter().GetResult();

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        if (_ownsFolder && Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }
}
