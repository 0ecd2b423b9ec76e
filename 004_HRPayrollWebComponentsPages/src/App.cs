/*
 * Renders the whole HTML document for the web program. The head holds the metadata and the
 * MudBlazor stylesheet; the body holds the router and then the framework and MudBlazor scripts.
 * HeadOutlet and Routes both use the interactive server render mode, so page changes and events
 * run over the server connection while the document around them is rendered statically. Routes
 * hands each matched page to RouteView, with MainLayout as the default layout.
 */
using HRPayroll.Web.Components.Layout;
using HRPayroll.Web.Components.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace HRPayroll.Web.Components;

/// <summary>
/// The page document; the router below it runs interactively on the server.
/// </summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        builder.OpenElement(3, "head");
        // The base href of "/" makes the relative _content and _framework paths resolve from the
        // site root, whatever the page address.
        builder.AddMarkupContent(4, "<meta charset=\"utf-8\" />\n<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />\n<base href=\"/\" />\n<title>Mass HR</title>\n<link href=\"_content/MudBlazor/MudBlazor.min.css\" rel=\"stylesheet\" />\n");
        builder.OpenComponent<HeadOutlet>(5);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        // blazor.web.js starts interactive rendering of the components marked with the render mode
        // above.
        builder.AddMarkupContent(8, "\n<script src=\"_framework/blazor.web.js\"></script>\n<script src=\"_content/MudBlazor/MudBlazor.min.js\"></script>\n");
        builder.CloseElement();
        builder.CloseElement();
    }
}

/// <summary>
/// Routes to the pages of this assembly in MainLayout; unknown addresses get the NotFound page.
/// </summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, "AppAssembly", typeof(Routes).Assembly);
        // Addresses that match no page in this assembly render NotFound.
        builder.AddComponentParameter(2, "NotFoundPage", typeof(NotFound));
        builder.AddComponentParameter(3, "Found", (RenderFragment<Microsoft.AspNetCore.Components.RouteData>)(routeData => view =>
        {
            view.OpenComponent<RouteView>(4);
            view.AddComponentParameter(5, "RouteData", routeData);
            // A page that declares its own Layout attribute overrides this default.
            view.AddComponentParameter(6, "DefaultLayout", typeof(MainLayout));
            view.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
