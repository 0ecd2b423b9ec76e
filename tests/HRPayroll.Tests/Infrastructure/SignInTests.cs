/*
 * Covers registration, PIN login and PIN change, logout, company management and the file-backed
 * session store. Tests act through IAuthenticationService and check the outcome both on the
 * service's results and on ISessionStore. A SessionStore built directly on the host's session.json
 * plays the part of another program reading the same file. It shows what that program sees while
 * the host is signed in and after the host clears the session.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Services;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 6 and 7: sign-in and companies, and the shared session store that follows them.
/// </summary>
public class SignInTests
{
    [Fact]
    public async Task Register_login_change_pin_and_logout()
    {
        using var host = new TestHost();
        var auth = host.Get<IAuthenticationService>();
        var first = await auth.RegisterAsync("admin@example.com", "9123", "1234", "Admin");
        // The first user registered becomes Admin; later ones become Employee.
        Assert.Equal(UserRole.Admin, first.Value.User!.Role);
        Assert.Equal(UserRole.Employee, (await auth.RegisterAsync("staff@example.com", "9123", "5678", "Staff")).Value.User!.Role);

        auth = host.Get<IAuthenticationService>();
        Assert.True((await auth.LoginAsync("admin@example.com", "9999")).IsFailure);
        var login = await auth.LoginAsync("admin@example.com", "1234");
        // Login returns the companies the user belongs to, and registration gave the admin one
        // default company.
        Assert.Equal("My Company Pte Ltd", Assert.Single(login.Value.Companies!).Name);
        Assert.Equal("admin@example.com", (await auth.GetCurrentUserAsync())!.Email);
        // A successful login marks the shared session as authenticated.
        Assert.True(host.Get<ISessionStore>().IsAuthenticated);

        // A wrong current PIN refuses the change; with the right one, the new PIN works at the
        // next login.
        Assert.True((await auth.ChangePinAsync(first.Value.User.Id, "0000", "4321")).IsFailure);
        Assert.True((await auth.ChangePinAsync(first.Value.User.Id, "1234", "4321")).IsSuccess);
        Assert.True((await host.Get<IAuthenticationService>().LoginAsync("admin@example.com", "4321")).IsSuccess);

        // Logout clears the session, so no current user remains.
        await auth.LogoutAsync();
        Assert.False(host.Get<ISessionStore>().IsAuthenticated);
        Assert.Null(await host.Get<IAuthenticationService>().GetCurrentUserAsync());
    }

    [Fact]
    public async Task Registration_refusals()
    {
        using var host = new TestHost();
        var auth = host.Get<IAuthenticationService>();
        // PINs of 3 and of 9 digits both fail, bounding the length to 4 to 8.
        Assert.Equal("PIN must be 4-8 digits.", (await auth.RegisterAsync("a@example.com", "1", "123", "A")).Error);
        Assert.Equal("PIN must be 4-8 digits.", (await auth.RegisterAsync("a@example.com", "1", "123456789", "A")).Error);
        await auth.RegisterAsync("a@example.com", "1", "1234", "A");
        // A second registration with the same email is refused.
        Assert.Equal("Email already registered.", (await auth.RegisterAsync("a@example.com", "1", "1234", "A")).Error);
    }

    [Fact]
    public async Task Another_program_sees_the_session_as_pending()
    {
        using var host = new TestHost();
        var user = await host.SignInAsync();
        var other = new SessionStore(Path.Combine(host.Folder, "session.json"));
        // The other store sees a signed-in session in the file but is not itself authenticated,
        // though it can still read the email and company.
        Assert.True(other.HasPendingSharedSession);
        Assert.False(other.IsAuthenticated);
        Assert.Equal("admin@example.com", other.PendingEmail);
        Assert.Equal(user.CompanyId, other.CompanyId);
        // CurrentUserService takes its company from whichever store it is given.
        Assert.Equal(user.CompanyId, new CurrentUserService(other).CompanyId);

        host.Get<ISessionStore>().Clear();
        // Clearing the host's store removes the shared session, which the other store then no
        // longer reports.
        Assert.False(other.HasPendingSharedSession);
    }

    [Fact]
    public async Task Companies_are_created_switched_and_deactivated()
    {
        using var host = new TestHost();
        var user = await host.SignInAsync();
        var auth = host.Get<IAuthenticationService>();
        // A blank company name is refused.
        Assert.True((await auth.CreateCompanyAsync(" ", "U1")).IsFailure);
        var created = (await auth.CreateCompanyAsync("Second Pte Ltd", "201912345K")).Value;
        Assert.Equal(2, (await auth.GetUserCompaniesAsync()).Count);

        // A second user is linked to the first company only.
        await auth.RegisterAsync("clerk@example.com", "91234568", "5678", "Clerk");
        // Registering signs in as the new user, so the company list now holds only the first
        // company.
        Assert.Equal(user.CompanyId, Assert.Single(await auth.GetUserCompaniesAsync()).Id);
        // A company the user is not linked to is reported as not found, for switching and
        // deactivating alike.
        Assert.Equal("Company not found.", (await auth.SwitchCompanyAsync(created.Id)).Error);
        Assert.Equal("Company not found.", (await auth.DeactivateCompanyAsync(created.Id)).Error);
        await auth.LoginAsync("admin@example.com", "1234");

        Assert.True((await auth.SwitchCompanyAsync(created.Id)).IsSuccess);
        Assert.Equal(created.Id, host.Get<ICurrentUserService>().CompanyId);
        // Switching updates both the current user's company and the session's company name.
        Assert.Equal("Second Pte Ltd", host.Get<ISessionStore>().CompanyName);

        // The company in use cannot be deactivated; the other one can, after which it drops off
        // the list and cannot be switched to.
        Assert.True((await auth.DeactivateCompanyAsync(created.Id)).IsFailure);
        Assert.True((await auth.DeactivateCompanyAsync(user.CompanyId)).IsSuccess);
        Assert.Equal(created.Id, Assert.Single(await auth.GetUserCompaniesAsync()).Id);
        Assert.True((await auth.SwitchCompanyAsync(user.CompanyId)).IsFailure);
    }
}
