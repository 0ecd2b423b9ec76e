/*
 * Resumes a pending session. When the session store reports one, the page shows its email and asks
 * for the PIN. It then signs in again with that email and PIN through the authentication service,
 * raises the authentication state and goes home. With nothing pending it sends the visitor to
 * /login. A failed sign-in keeps them here and shows the service's error.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Desktop.Auth;
using HRPayroll.Desktop.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// Unlocks a session that another start of the desktop program signed in on this machine (for
/// instance before a restart): its user enters the PIN here, or someone else signs in from /login.
/// </summary>
[Route("/lock")]
[Layout(typeof(EmptyLayout))]
public class LockPage : ComponentBase
{
    [Inject] private ISessionStore SessionStore { get; set; } = null!;
    [Inject] private IAuthenticationService AuthService { get; set; } = null!;
    [Inject] private LocalAuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    private string _pin = "";
    private string? _error;

    protected override void OnInitialized()
    {
        // Checked once, at initialisation: with nothing pending there is no email to unlock, so
        // the login form is the only way in.
        if (!SessionStore.HasPendingSharedSession)
            Navigation.NavigateTo("/login");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(2, "Class", "mt-16");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(container => FormFields.Card(container, 4, card =>
        {
            FormFields.Heading(card, 5, "Session Locked", Typo.h5);
            FormFields.Alert(card, 6, Severity.Info, $"Signed in as {SessionStore.PendingEmail}. Enter your PIN to continue.");
            // _error holds the last failure; it is never cleared, and only disappears when a
            // successful unlock navigates away.
            if (_error is not null)
                FormFields.Alert(card, 7, Severity.Error, _error);
            FormFields.TextField(card, 8, this, "PIN", _pin, v => _pin = v, secret: true);
            FormFields.Button(card, 9, this, "Unlock", Unlock);
            card.OpenComponent<MudLink>(10);
            card.AddComponentParameter(11, "Href", "/login");
            card.AddComponentParameter(12, "Class", "ml-4");
            card.AddComponentParameter(13, "ChildContent", (RenderFragment)(link => link.AddContent(14, "Sign in as someone else")));
            card.CloseComponent();
        })));
        builder.CloseComponent();
    }

    private async Task Unlock()
    {
        // A missing pending email is passed as an empty string rather than null.
        var result = await AuthService.LoginAsync(SessionStore.PendingEmail ?? "", _pin);
        if (result.IsFailure)
        {
            _error = result.Error;
            return;
        }
        // Raised before navigating, so components that listen for authentication state see the
        // signed-in user when the home page renders.
        AuthStateProvider.NotifyAuthenticationStateChanged();
        Navigation.NavigateTo("/");
    }
}
