/*
 * Wraps every routed page in the web program's shell. MudBlazor's theme, popover, dialog and
 * snackbar providers are rendered once, ahead of the layout. Then come an app bar and a main area
 * whose container receives Body, the page the router matched. Because the providers sit in the
 * layout, pages rendered inside it can use popovers, dialogs and snackbars without adding them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Web.Components.Layout;

/// <summary>
/// The web program's app chrome: the MudBlazor providers, an app bar with the title and a link to
/// Payroll History, then the page.
/// </summary>
public class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Created once per layout instance, so every render passes the same theme object to the
    /// provider.
    /// </summary>
    private readonly MudTheme _theme = new()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#1565C0",
            Secondary = "#00897B",
            AppbarBackground = "#1565C0",
            Background = "#F5F5F5",
        },
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", _theme);
        builder.CloseComponent();
        // MudBlazor components that open popovers, dialogs or snackbars need these providers in
        // the tree; without them, menus, dialogs and snackbar messages do not appear.
        builder.OpenComponent<MudPopoverProvider>(2);
        builder.CloseComponent();
        builder.OpenComponent<MudDialogProvider>(3);
        builder.CloseComponent();
        builder.OpenComponent<MudSnackbarProvider>(4);
        builder.CloseComponent();

        builder.OpenComponent<MudLayout>(5);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<MudAppBar>(7);
            layout.AddComponentParameter(8, "Elevation", 1);
            layout.AddComponentParameter(9, "Color", Color.Primary);
            layout.AddComponentParameter(10, "ChildContent", (RenderFragment)(bar =>
            {
                bar.OpenComponent<MudText>(11);
                bar.AddComponentParameter(12, "Typo", Typo.h6);
                bar.AddComponentParameter(13, "ChildContent", (RenderFragment)(title => title.AddContent(14, "Mass HR")));
                bar.CloseComponent();
                // The spacer pushes the following button to the far end of the bar.
                bar.OpenComponent<MudSpacer>(15);
                bar.CloseComponent();
                bar.OpenComponent<MudButton>(16);
                bar.AddComponentParameter(17, "Variant", Variant.Text);
                bar.AddComponentParameter(18, "Color", Color.Inherit);
                // Href makes the button a link, so a click navigates to the history page without a
                // handler.
                bar.AddComponentParameter(19, "Href", "/payroll/history");
                bar.AddComponentParameter(20, "ChildContent", (RenderFragment)(label => label.AddContent(21, "Payroll History")));
                bar.CloseComponent();
            }));
            layout.CloseComponent();

            layout.OpenComponent<MudMainContent>(22);
            // The top padding keeps page content clear of the app bar above it.
            layout.AddComponentParameter(23, "Class", "pt-16");
            layout.AddComponentParameter(24, "ChildContent", (RenderFragment)(main =>
            {
                main.OpenComponent<MudContainer>(25);
                main.AddComponentParameter(26, "MaxWidth", MaxWidth.ExtraLarge);
                main.AddComponentParameter(27, "Class", "mt-4 pb-6");
                // Body is the page content that the router supplies to this layout.
                main.AddComponentParameter(28, "ChildContent", Body);
                main.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
