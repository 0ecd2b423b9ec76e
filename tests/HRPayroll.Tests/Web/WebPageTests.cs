/*
 * Renders the web program's Payroll History page and its router against a newly seeded database,
 * after registering an admin and, where needed, calculating payroll runs through the real
 * services. The assertions read the rendered table rows, the markup and the app bar of the layout.
 */
using Bunit;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Infrastructure.Persistence;
using HRPayroll.Web.Components;
using HRPayroll.Web.Components.Pages;
using Microsoft.AspNetCore.Components;

namespace HRPayroll.Tests.Web;

/// <summary>
/// Jobs 31-33: the web program's Payroll History and Not Found pages in its MainLayout.
/// </summary>
public class WebPageTests
{
    [Fact]
    public async Task Payroll_history_lists_the_companys_runs_newest_first()
    {
        await using var ctx = ProgramContext.Web();
        await ctx.Get<IAuthenticationService>().RegisterAsync("admin@example.com", "9123", "1234", "Admin");
        await TestHost.AddEmployeeAsync(ctx.Get<HRPayrollDbContext>(), "E001", 5000m);
        var payroll = ctx.Get<IPayrollCalculationService>();
        // Two months are calculated and only February is finalized, so the rows differ in status
        // as well as in period.
        await payroll.CalculatePayrollAsync(2026, 2);
        await payroll.CalculatePayrollAsync(2026, 3);
        await payroll.FinalizePayrollAsync((await ctx.Get<IPayrollRepository>().GetByPeriodAsync(2026, 2))!.Id);

        var cut = ctx.Render<PayrollHistoryPage>();
        // The page loads its runs after the first render, so the check is retried until two rows
        // appear or the context's 10-second wait runs out.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
        var rows = cut.FindAll("tbody tr").Select(r => r.TextContent).ToList();
        // Newest first: March, calculated later, comes before February.
        Assert.StartsWith("Mar 2026", rows[0]);
        Assert.Contains("Calculated", rows[0]);
        Assert.StartsWith("Feb 2026", rows[1]);
        // 5,000.00 is the basic salary given to E001.
        Assert.Contains("5,000.00", rows[1]);
        Assert.Contains("3,995.50", rows[1]);
        Assert.Contains("Finalized", rows[1]);
    }

    [Fact]
    public async Task Payroll_history_without_runs_shows_the_empty_message()
    {
        await using var ctx = ProgramContext.Web();
        await ctx.Get<IAuthenticationService>().RegisterAsync("admin@example.com", "9123", "1234", "Admin");
        var cut = ctx.Render<PayrollHistoryPage>();
        // Registration alone creates no payroll run, so the table is empty.
        cut.WaitForAssertion(() => Assert.Contains("No payroll runs found.", cut.Markup));
    }

    [Theory]
    [InlineData("/not-found")]
    [InlineData("/nowhere")]
    public async Task Not_found_renders_inside_the_main_layout(string address)
    {
        await using var ctx = ProgramContext.Web();
        // Setting the address before rendering Routes decides which route the router matches; both
        // a declared path and an unknown one are checked.
        ctx.Get<NavigationManager>().NavigateTo(address);
        var cut = ctx.Render<Routes>();
        Assert.Contains("Sorry, the content you are looking for does not exist.", cut.Markup);
        // The app bar text proves the message is shown inside MainLayout and not as a bare page.
        Assert.Contains("Payroll History", cut.Find(".mud-appbar").TextContent);
    }
}
