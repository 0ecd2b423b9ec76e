/*
 * Renders the desktop program's Blazor pages with bUnit inside a ProgramContext and drives them as
 * a user would, through the Fill and Click helpers imported statically from that context. Most
 * tests first register an admin through the authentication service, then act on a page and wait
 * for the markup, the current path, the newest snackbar or the database to change. The AIS test
 * writes a real file into the desktop folder and deletes it at the end. The settings test serves
 * an update manifest from a local HttpListener. The lock test opens two contexts on one folder,
 * which is how one program sees the other's session.
 */
using Bunit;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Desktop.Auth;
using HRPayroll.Desktop.Components.Layout;
using HRPayroll.Desktop.Components.Pages;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Quaverix.UpdateClient;
using System.Net;
using static HRPayroll.Tests.ProgramContext;

namespace HRPayroll.Tests.Desktop;

/// <summary>
/// Jobs 26-30: the desktop pages and the licence gate.
/// </summary>
public class DesktopPageTests
{
    /// <summary>
    /// Registers the admin user through the authentication service and leaves that user signed in;
    /// the lock test later unlocks with the same PIN, 1234.
    /// </summary>
    private static async Task RegisterAsync(ProgramContext ctx)
        => await ctx.Get<IAuthenticationService>().RegisterAsync("admin@example.com", "9123", "1234", "Admin");

    [Fact]
    public async Task Ais_page_previews_and_writes_the_file_to_the_desktop()
    {
        await using var ctx = ProgramContext.Desktop();
        await RegisterAsync(ctx);
        var year = DateTime.Today.Year;
        var db = ctx.Get<HRPayrollDbContext>();
        await TestHost.AddEmployeeAsync(db, "E001", 5000m);
        var cut = ctx.Render<AisSubmissionPage>();

        // Before a UEN is set, the page refuses to generate the file and reports this in the
        // newest snackbar.
        Click(cut, "Generate AIS File");
        cut.WaitForAssertion(() => Assert.StartsWith("Company UEN is not configured", ctx.Get<ISnackbar>().ShownSnackbars.Last().Message));

        (await db.Companies.SingleAsync()).Uen = "201912345K";
        await db.SaveChangesAsync();
        // Calculating and finalising January gives the employee a finalized entry for the year,
        // which the AIS file and its preview report.
        await ctx.Get<IPayrollCalculationService>().CalculatePayrollAsync(year, 1);
        await ctx.Get<IPayrollCalculationService>().FinalizePayrollAsync((await ctx.Get<IPayrollRepository>().GetByPeriodAsync(year, 1))!.Id);

        Click(cut, "Preview");
        cut.WaitForAssertion(() => Assert.Contains($"AIS Preview — {year} (1 employees)", cut.Markup));
        Assert.Equal("5,000.00", cut.FindAll("tbody tr td").Last().TextContent.Trim()); // total income: salary, bonus and allowances only

        // With DoNotVerify the desktop path is returned even when that folder does not exist, so
        // it is created first for the page to write into.
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify);
        Directory.CreateDirectory(desktop);
        var file = Path.Combine(desktop, $"AIS_Submission_{year}.txt");
        Click(cut, "Generate AIS File");
        cut.WaitForAssertion(() => Assert.Equal($"AIS file saved to: {file}", ctx.Get<ISnackbar>().ShownSnackbars.Last().Message));
        // The file opens with the header record that carries the UEN set above; because it sits in
        // the real desktop folder, it is deleted at the end.
        Assert.StartsWith("0|201912345K|", File.ReadAllText(file));
        File.Delete(file);
    }

    [Fact]
    public async Task Main_layout_sends_to_the_licence_page_while_the_licence_is_refused()
    {
        await using var ctx = ProgramContext.Desktop();
        await RegisterAsync(ctx);
        // Rendering the layout alone is enough to navigate to the licence page.
        ctx.Render<MainLayout>();
        Assert.Equal("/license", ctx.CurrentPath);
        Assert.Contains("Licence not valid.", ctx.Render<LicensePage>().Markup);
    }

    [Fact]
    public async Task Login_registers_signs_in_and_refuses_a_wrong_pin()
    {
        await using var ctx = ProgramContext.Desktop();
        var cut = ctx.Render<LoginPage>();
        Fill(cut, "Email", "admin@example.com");
        Fill(cut, "PIN", "1234");
        Fill(cut, "Full Name", "Admin");
        // Registering from the page also signs the user in and moves to the home path.
        Click(cut, "Register");
        cut.WaitForAssertion(() => Assert.Equal("/", ctx.CurrentPath));
        Assert.True(ctx.Get<ICurrentUserService>().IsAuthenticated);

        // After a logout, a wrong PIN leaves the page showing the error, and the right PIN then
        // signs the user in.
        await ctx.Get<IAuthenticationService>().LogoutAsync();
        cut = ctx.Render<LoginPage>();
        Fill(cut, "Email", "admin@example.com");
        Fill(cut, "PIN", "9999");
        Click(cut, "Sign In");
        cut.WaitForAssertion(() => Assert.Contains("Invalid email or PIN.", cut.Markup));
        Fill(cut, "PIN", "1234");
        Click(cut, "Sign In");
        cut.WaitForAssertion(() => Assert.True(ctx.Get<ISessionStore>().IsAuthenticated));
    }

    [Fact]
    public async Task Lock_page_unlocks_the_other_programs_session()
    {
        await using var first = ProgramContext.Desktop();
        await RegisterAsync(first);
        // The second context opens the first one's folder after the first has registered, so it
        // finds that session pending rather than signed in.
        await using var ctx = ProgramContext.Desktop(first.Folder);
        Assert.True(ctx.Get<ISessionStore>().HasPendingSharedSession);

        var cut = ctx.Render<LockPage>();
        Assert.Contains("Signed in as admin@example.com.", cut.Markup);
        Fill(cut, "PIN", "1234");
        Click(cut, "Unlock");
        cut.WaitForAssertion(() => Assert.Equal("/", ctx.CurrentPath));
        Assert.True(ctx.Get<ISessionStore>().IsAuthenticated);
    }

    [Fact]
    public async Task Companies_page_creates_and_switches()
    {
        await using var ctx = ProgramContext.Desktop();
        await RegisterAsync(ctx);
        var cut = ctx.Render<CompaniesPage>();
        Fill(cut, "Company Name", "Second Pte Ltd");
        Fill(cut, "UEN", "201912345K");
        Click(cut, "Create");
        cut.WaitForAssertion(() => Assert.Contains("Second Pte Ltd (201912345K)", cut.Markup));

        // The Switch button of the current company is disabled, so the first enabled one belongs
        // to the new company. InvokeAsync runs the click on the renderer's dispatcher.
        await cut.InvokeAsync(() => cut.FindAll("button").Where(b => b.TextContent.Trim() == "Switch").First(b => !b.HasAttribute("disabled")).Click());
        cut.WaitForAssertion(() => Assert.Equal("Second Pte Ltd", ctx.Get<ICurrentUserService>().CompanyName));
        Assert.Contains("Second Pte Ltd (201912345K) — current", cut.Markup);
    }

    [Fact]
    public async Task Settings_page_saves_the_uen_and_cpf_submission_number()
    {
        // The update manifest is served on this machine, and the update options point there.
        using var server = new HttpListener();
        var port = Random.Shared.Next(20000, 60000);
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        // Only the first request is answered: the manifest path gets version 9.9.9, and any other
        // path gets an empty JSON object.
        _ = server.GetContextAsync().ContinueWith(t =>
        {
            using var response = t.Result.Response;
            var body = System.Text.Encoding.UTF8.GetBytes(t.Result.Request.Url!.AbsolutePath == "/MassHR/desktop/stable/manifest.json" ? "{\"Version\":\"9.9.9\"}" : "{}");
            response.OutputStream.Write(body);
        });
        // These options point the update client at the listener with current version 1.0.0, so the
        // page should report 9.9.9 as available.
        await using var ctx = ProgramContext.Desktop(configure: services => services.AddSingleton(new UpdateClientOptions
        {
            ServerBaseUrl = $"http://127.0.0.1:{port}", AppName = "MassHR", AppVariant = "desktop", Channel = "stable", CurrentVersion = "1.0.0"
        }));
        await RegisterAsync(ctx);
        var cut = ctx.Render<SettingsPage>();
        cut.WaitForAssertion(() => Assert.Contains("Version 9.9.9 is available.", cut.Markup));
        Fill(cut, "UEN", "201912345K");
        Fill(cut, "CPF Submission Number (UEN + payment type + serial, e.g. 201912345KPTE01)", "201912345KPTE01");
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Equal("Settings saved.", ctx.Get<ISnackbar>().ShownSnackbars.Last().Message));

        var db = ctx.Get<HRPayrollDbContext>();
        // AsNoTracking reads the saved rows from the database rather than any entity this context
        // already tracks.
        Assert.Equal("201912345K", (await db.Companies.AsNoTracking().SingleAsync()).Uen);
        Assert.Equal("201912345KPTE01", (await db.CompanySettings.AsNoTracking().SingleAsync(s => s.Key == "Cpf:SubmissionNumber")).Value);
    }

    [Fact]
    public async Task Home_shows_the_user_and_company_and_the_menu_links_the_pages()
    {
        await using var ctx = ProgramContext.Desktop();
        await RegisterAsync(ctx);
        var home = ctx.Render<HomePage>();
        Assert.Contains("My Company Pte Ltd", home.Markup);
        Assert.Contains("Signed in as admin@example.com (Admin)", home.Markup);
        // The menu holds exactly these four links, in this order.
        Assert.Equal(["/", "/tax/ais", "/companies", "/settings"], ctx.Render<NavMenu>().FindAll("a").Select(a => a.GetAttribute("href")));

        // A company switch as MainLayout makes it: the re-raised state renders home again.
        var auth = ctx.Get<IAuthenticationService>();
        // Value is the created company, and its Id is what the switch takes.
        var second = (await auth.CreateCompanyAsync("Second Pte Ltd", "201912345K")).Value;
        await auth.SwitchCompanyAsync(second.Id);
        await home.InvokeAsync(() => ctx.Get<LocalAuthenticationStateProvider>().NotifyAuthenticationStateChanged());
        home.WaitForAssertion(() => Assert.Contains("Second Pte Ltd", home.Markup));
    }
}
