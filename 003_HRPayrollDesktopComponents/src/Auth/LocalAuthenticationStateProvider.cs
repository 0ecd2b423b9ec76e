/*
 * Turns the scoped current user into a ClaimsPrincipal for Blazor authorization and builds it
 * afresh each time it is asked. Because nothing is cached here, callers must raise
 * NotifyAuthenticationStateChanged after the user or company changes so that subscribers pick up
 * the new claims.
 */
using System.Security.Claims;
using HRPayroll.Application.Common.Interfaces;
using Microsoft.AspNetCore.Components.Authorization;

namespace HRPayroll.Desktop.Auth;

/// <summary>
/// Builds the signed-in principal from the current user; pages raise the change after sign-in,
/// sign-out and company switches.
/// </summary>
public class LocalAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly ICurrentUserService _currentUser;

    public LocalAuthenticationStateProvider(ICurrentUserService currentUser)
    {
        _currentUser = currentUser;
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        // An identity without an authentication type counts as not authenticated, so authorization
        // treats this as signed out.
        if (!_currentUser.IsAuthenticated)
            return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())));

        // Missing values become empty strings, and CompanyId is a custom claim type rather than a
        // standard one.
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, _currentUser.UserId.ToString()!),
            new(ClaimTypes.Name, _currentUser.Email ?? ""),
            new(ClaimTypes.Role, _currentUser.Role ?? ""),
            new("CompanyId", _currentUser.CompanyId?.ToString() ?? ""),
        };
        return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Local"))));
    }

    /// <summary>
    /// Hands the freshly built state to subscribers such as the cascading authentication state.
    /// </summary>
    public void NotifyAuthenticationStateChanged() => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
}
