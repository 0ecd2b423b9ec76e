/*
 * Lists the signed-in user's companies and renders each one with Switch and Deactivate buttons,
 * followed by a form for a new company. Every action goes to the authentication service and
 * reports its Result in a snackbar. On success the page reloads the list by calling
 * OnInitializedAsync again, and a switch also raises the authentication state. The row marked
 * IsDefault is the current company.
 */
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Desktop.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// The user's companies: switch to one, create one, or deactivate one that is not the current.
/// </summary>
[Route("/companies")]
public class CompaniesPage : ComponentBase
{
    [Inject] private IAuthenticationService AuthService { get; set; } = null!;
    [Inject] private LocalAuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    /// <summary>
    /// Starts empty so the first render, before loading finishes, shows no rows.
    /// </summary>
    private List<CompanyDto> _companies = new();
    private string _name = "";
    private string _uen = "";

    protected override async Task OnInitializedAsync() => _companies = (await AuthService.GetUserCompaniesAsync()).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        FormFields.Heading(builder, 0, "Companies");
        FormFields.Card(builder, 1, card =>
        {
            foreach (var company in _companies)
            {
                card.OpenElement(2, "div");
                // Keyed by company id so rows keep their identity when the list is reloaded after
                // an action.
                card.SetKey(company.Id);
                card.AddAttribute(3, "class", "d-flex align-center gap-4 mb-2");
                card.OpenComponent<MudText>(4);
                card.AddComponentParameter(5, "Style", "min-width: 300px;");
                // Shows the name, then the UEN in brackets only when there is one, then a current
                // marker on the IsDefault row, giving Name (UEN) — current.
                card.AddComponentParameter(6, "ChildContent", (RenderFragment)(t =>
                    t.AddContent(7, $"{company.Name}{(string.IsNullOrEmpty(company.Uen) ? "" : $" ({company.Uen})")}{(company.IsDefault ? " — current" : "")}")));
                card.CloseComponent();
                FormFields.Button(card, 8, this, "Switch", () => Switch(company.Id), Variant.Outlined, company.IsDefault);
                FormFields.Button(card, 9, this, "Deactivate", () => Deactivate(company.Id), Variant.Text, company.IsDefault);
                card.CloseElement();
            }
        });
        FormFields.Card(builder, 10, card =>
        {
            FormFields.Heading(card, 11, "New Company", Typo.h6);
            FormFields.TextField(card, 12, this, "Company Name", _name, v => _name = v);
            FormFields.TextField(card, 13, this, "UEN", _uen, v => _uen = v);
            FormFields.Button(card, 14, this, "Create", Create);
        });
    }

    private async Task Create()
    {
        var result = await AuthService.CreateCompanyAsync(_name, _uen);
        // The message uses the trimmed name, and the fields are cleared only on success, so a
        // failed create keeps what was typed.
        if (Report(result, $"Created {_name.Trim()}."))
        {
            _name = _uen = "";
            // Reloading reuses OnInitializedAsync, which replaces the whole list.
            await OnInitializedAsync();
        }
    }

    /// <summary>
    /// The authentication state is raised again, since it carries the company.
    /// </summary>
    private async Task Switch(int companyId)
    {
        if (Report(await AuthService.SwitchCompanyAsync(companyId), "Company switched."))
        {
            // Without this, the principal would keep the old CompanyId claim until the next state
            // change.
            AuthStateProvider.NotifyAuthenticationStateChanged();
            await OnInitializedAsync();
        }
    }

    private async Task Deactivate(int companyId)
    {
        if (Report(await AuthService.DeactivateCompanyAsync(companyId), "Company deactivated."))
            await OnInitializedAsync();
    }

    private bool Report(HRPayroll.Application.Common.Models.Result result, string success)
    {
        // A failure without error text shows Failed., and the return value lets callers reload
        // only on success.
        Snackbar.Add(result.IsSuccess ? success : result.Error ?? "Failed.", result.IsSuccess ? Severity.Success : Severity.Error);
        return result.IsSuccess;
    }
}
