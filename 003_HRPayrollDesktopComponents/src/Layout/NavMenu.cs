/*
 * Renders a MudNavMenu with one MudNavLink per entry of a fixed table, in table order. The render
 * tree is built by hand: the loop opens one link per entry and passes its route, match mode, icon
 * and text as component parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Layout;

/// <summary>
/// The drawer's links, one per page of the shell.
/// </summary>
public class NavMenu : ComponentBase
{
    /// <summary>
    /// Each entry holds the route, the shown text and inline SVG markup for the link's Icon
    /// parameter; adding a page to the menu means adding an entry here.
    /// </summary>
    private static readonly (string Href, string Title, string Icon)[] Links =
    [
        ("/", "Home", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>"),
        ("/tax/ais", "AIS Submission", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M14 2H6c-1.1 0-2 .9-2 2v16c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V8l-6-6zm2 16H8v-2h8v2zm0-4H8v-2h8v2zm-3-5V3.5L18.5 9H13z\"/>"),
        ("/companies", "Companies", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 7V3H2v18h20V7H12zM6 19H4v-2h2v2zm0-4H4v-2h2v2zm0-4H4V9h2v2zm0-4H4V5h2v2zm4 12H8v-2h2v2zm0-4H8v-2h2v2zm0-4H8V9h2v2zm0-4H8V5h2v2zm10 12h-8v-2h2v-2h-2v-2h2v-2h-2V9h8v10z\"/>"),
        ("/settings", "Settings", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19.14 12.94c.04-.3.06-.61.06-.94 0-.32-.02-.64-.07-.94l2.03-1.58a.49.49 0 0 0 .12-.61l-1.92-3.32a.488.488 0 0 0-.59-.22l-2.39.96c-.5-.38-1.03-.7-1.62-.94l-.36-2.54a.484.484 0 0 0-.48-.41h-3.84c-.24 0-.43.17-.47.41l-.36 2.54c-.59.24-1.13.57-1.62.94l-2.39-.96c-.22-.08-.47 0-.59.22L2.74 8.87c-.12.21-.08.47.12.61l2.03 1.58c-.05.3-.09.63-.09.94s.02.64.07.94l-2.03 1.58a.49.49 0 0 0-.12.61l1.92 3.32c.12.22.37.29.59.22l2.39-.96c.5.38 1.03.7 1.62.94l.36 2.54c.05.24.24.41.48.41h3.84c.24 0 .44-.17.47-.41l.36-2.54c.59-.24 1.13-.56 1.62-.94l2.39.96c.22.08.47 0 .59-.22l1.92-3.32c.12-.22.07-.47-.12-.61l-2.01-1.58zM12 15.6c-1.98 0-3.6-1.62-3.6-3.6s1.62-3.6 3.6-3.6 3.6 1.62 3.6 3.6-1.62 3.6-3.6 3.6z\"/>"),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudNavMenu>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(menu =>
        {
            // The same sequence numbers repeat on each pass of the loop, which Blazor allows
            // inside a loop; the key set below ties each link to its route when the table changes.
            foreach (var (href, title, icon) in Links)
            {
                menu.OpenComponent<MudNavLink>(2);
                // SetKey has to follow OpenComponent directly, before any parameter is added.
                menu.SetKey(href);
                menu.AddComponentParameter(3, "Href", href);
                // Home matches only itself; the other links also light up for their sub-pages.
                menu.AddComponentParameter(4, "Match", href == "/" ? NavLinkMatch.All : NavLinkMatch.Prefix);
                menu.AddComponentParameter(5, "Icon", icon);
                // The link text goes in as child content, not as a parameter.
                menu.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, title)));
                menu.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
