/*
 * One form both signs in and registers. Each button reads the page's fields, trimming all but the
 * PIN, calls the authentication service and passes its result to Complete. Complete either shows
 * the error in an alert above the fields, or raises the authentication state and navigates home.
 * Sign-in sends only the email and PIN; registering also sends the full name and phone.
 */
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Desktop.Auth;
using HRPayroll.Desktop.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// Sign-in with email and PIN. A new database has no user, so the same form also registers one:
/// the first user becomes Admin of the default company.
/// </summary>
[Route("/login")]
[Layout(typeof(EmptyLayout))]
public class LoginPage : ComponentBase
{
    [Inject] private IAuthenticationService AuthService { get; set; } = null!;
    [Inject] private LocalAuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// The field values live on the page between renders. Each text field writes back through its
    /// change callback, so the button handlers read what is on screen.
    /// </summary>
    private string _email = "";
    private string _pin = "";
    private string _fullName = "";
    private string _phone = "";
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(2, "Class", "mt-16");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(container => FormFields.Card(container, 4, card =>
        {
            FormFields.Heading(card, 5, "Mass HR — Sign In", Typo.h5);
            // Shows the last failure from either button. The next failure replaces it, and nothing
            // else clears it.
            if (_error is not null)
                FormFields.Alert(card, 6, Severity.Error, _error);
            FormFields.TextField(card, 7, this, "Email", _email, v => _email = v);
            FormFields.TextField(card, 8, this, "PIN", _pin, v => _pin = v, secret: true);
            FormFields.Button(card, 9, this, "Sign In", SignIn);
            card.AddMarkupContent(10, "<p class=\"mt-6 mb-2 mud-typography mud-typography-body2\">First time here? Add your name and phone, then register.</p>");
            FormFields.TextField(card, 11, this, "Full Name", _fullName, v => _fullName = v);
            FormFields.TextField(card, 12, this, "Phone", _phone, v => _phone = v);
            FormFields.Button(card, 13, this, "Register", Register, Variant.Outlined);
        })));
        builder.CloseComponent();
    }

    /// <summary>
    /// The PIN is passed as typed, without trimming, so leading or trailing spaces count as part of
    /// it.
    /// </summary>
    private async Task SignIn() => Complete(await AuthService.LoginAsync(_email.Trim(), _pin));

    /// <summary>
    /// The arguments go in the order email, phone, PIN, full name.
    /// </summary>
    private async Task Register() => Complete(await AuthService.RegisterAsync(_email.Trim(), _phone.Trim(), _pin, _fullName.Trim()));

    /// <summary>
    /// On success the authentication state is raised again before going home, so the shell sees
    /// the new user.
    /// </summary>
    private void Complete(Result<AuthResultDto> result)
    {
        if (result.IsFailure)
        {
            _error = result.Error;
            return;
        }
        AuthStateProvider.NotifyAuthenticationStateChanged();
        Navigation.NavigateTo("/");
    }
}
