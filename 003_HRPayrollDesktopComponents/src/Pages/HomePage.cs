/*
 * Home page: a heading and one card that shows the current user's company name, then their email
 * and role. The values are read from the current user service on every render.
 */
using HRPayroll.Application.Common.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Pages;

[Route("/")]
public class HomePage : ComponentBase
{
    [Inject] private ICurrentUserService CurrentUser { get; set; } = null!;

    // MainLayout re-raises the authentication state after a company switch; receiving it renders
    // the page again with the new company.
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        FormFields.Heading(builder, 0, "Home");
        FormFields.Card(builder, 1, card =>
        {
            card.OpenComponent<MudText>(2);
            card.AddComponentParameter(3, "Typo", Typo.h6);
            // When CompanyName is null, the card shows the fallback text instead of an empty line.
            card.AddComponentParameter(4, "ChildContent", (RenderFragment)(t => t.AddContent(5, CurrentUser.CompanyName ?? "No company selected")));
            card.CloseComponent();
            card.OpenComponent<MudText>(6);
            card.AddComponentParameter(7, "ChildContent", (RenderFragment)(t => t.AddContent(8, $"Signed in as {CurrentUser.Email} ({CurrentUser.Role})")));
            card.CloseComponent();
        });
    }
}
