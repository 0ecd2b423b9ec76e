/*
 * Asks the licence service once, when the page initialises, and shows the answer in a small
 * centred card. A valid licence gets a success alert with the employee limit and a link home. An
 * invalid one gets an error alert with the service's message.
 */
using HRPayroll.Desktop.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Quaverix.UpdateClient;
using Quaverix.UpdateClient.Models;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// Shows what the licence check answered; MainLayout sends every user here while it refuses.
/// </summary>
[Route("/license")]
[Layout(typeof(EmptyLayout))]
public class LicensePage : ComponentBase
{
    [Inject] private ILicenseService LicenseService { get; set; } = null!;

    private LicenseResult? _result;

    protected override async Task OnInitializedAsync() => _result = await LicenseService.ValidateAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddComponentParameter(1, "MaxWidth", MaxWidth.Small);
        builder.AddComponentParameter(2, "Class", "mt-16");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(container => FormFields.Card(container, 4, card =>
        {
            FormFields.Heading(card, 5, "Licence", Typo.h5);
            // OnInitializedAsync renders once before its await completes, so _result is still null
            // on that first render. Returning here leaves only the heading showing.
            if (_result is null)
                return;
            if (_result.Valid)
            {
                FormFields.Alert(card, 6, Severity.Success, $"Licence valid for up to {_result.MaxEmployees} employees.");
                // A plain anchor back to the root, offered only when the licence is valid.
                card.AddMarkupContent(7, "<a href=\"/\">Continue</a>");
            }
            else
            {
                FormFields.Alert(card, 8, Severity.Error, $"Licence not valid. {_result.Message}");
            }
        })));
        builder.CloseComponent();
    }
}
