/*
 * Renders a static page at /not-found inside MainLayout with a "Not Found" heading and a short
 * apology message, and has no state, parameters or lifecycle logic.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace HRPayroll.Web.Components.Pages;


[Microsoft.AspNetCore.Components.Layout(typeof(Web.Components.Layout.MainLayout))]
[Microsoft.AspNetCore.Components.Route("/not-found")]
public class NotFound : ComponentBase
{
  protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
  {
    __builder.AddMarkupContent(0, "<h3>Not Found</h3>\r\n");
    __builder.AddMarkupContent(1, "<p>Sorry, the content you are looking for does not exist.</p>");
  }
}
