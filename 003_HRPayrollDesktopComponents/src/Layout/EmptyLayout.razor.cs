/*
 * Wraps a page in the MudBlazor theme, popover, dialog and snackbar providers without an app bar
 * or drawer, so pages using this layout can still open MudBlazor popovers, dialogs and snackbars.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Layout;

public class EmptyLayout : LayoutComponentBase
{
    private readonly MudTheme _theme = new()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#1565C0",
            Secondary = "#00897B",
            AppbarBackground = "#1565C0",
        },
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The providers are emitted before Body so MudBlazor components inside the page can find
        // them; the hard-coded sequence numbers must stay unique and stable for the renderer's
        // diffing.
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", _theme);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\n");
        builder.OpenComponent<MudPopoverProvider>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");
        builder.OpenComponent<MudDialogProvider>(5);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\n");
        builder.OpenComponent<MudSnackbarProvider>(7);
        builder.CloseComponent();
        builder.AddMarkupContent(8, "\n\n");
        builder.AddContent(9, Body);
    }
}
