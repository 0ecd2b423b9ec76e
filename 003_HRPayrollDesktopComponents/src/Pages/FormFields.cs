/*
 * Builds the shared MudBlazor form pieces into a caller's render tree: a text field, a button, a
 * heading, an alert and a paper card. Each helper wraps its component in a region opened at the
 * sequence number the caller passes. Inside that region the numbers 0 to 6 are scoped to it, so
 * they never collide with the caller's own numbers or with another helper's. Pages call these
 * helpers in order inside BuildRenderTree and nest the others inside Card through its content
 * fragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

// Each helper opens a region at the sequence number its caller passes as a literal.
#pragma warning disable ASP0006

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// The text field that every form page uses, in a region of its own so its sequence numbers stay
/// fixed wherever it is placed.
/// </summary>
internal static class FormFields
{
    /// <summary>
    /// The receiver is the component whose state the callback changes. Creating the callback
    /// against it makes Blazor re-render that component after each edit, so the field shows the new
    /// value.
    /// </summary>
    public static void TextField(RenderTreeBuilder builder, int sequence, object receiver, string label, string value, Action<string> changed, bool secret = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "Label", label);
        builder.AddComponentParameter(2, "Value", value);
        // A null from the field becomes an empty string, so handlers such as v => _pin = v never
        // store null.
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(receiver, v => changed(v ?? "")));
        // Setting secret switches the input to a password box, which the PIN fields use.
        builder.AddComponentParameter(4, "InputType", secret ? InputType.Password : InputType.Text);
        builder.AddComponentParameter(5, "Variant", Variant.Outlined);
        builder.AddComponentParameter(6, "Class", "mb-3");
        builder.CloseComponent();
        builder.CloseRegion();
    }

    public static void Button(RenderTreeBuilder builder, int sequence, object receiver, string label, Func<Task> onClick, Variant variant = Variant.Filled, bool disabled = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudButton>(0);
        builder.AddComponentParameter(1, "Variant", variant);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Disabled", disabled);
        // The onClick task is wrapped with the receiver, so that component re-renders after the
        // task finishes, for example to show an error the handler set.
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(receiver, onClick));
        // The label becomes the button's child content; the 6 is a sequence number in that
        // fragment's own builder.
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, label)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    public static void Heading(RenderTreeBuilder builder, int sequence, string text, Typo typo = Typo.h4)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", typo);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    public static void Alert(RenderTreeBuilder builder, int sequence, Severity severity, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudAlert>(0);
        builder.AddComponentParameter(1, "Severity", severity);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(t => t.AddContent(4, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A paper card around the given content.
    /// </summary>
    public static void Card(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Elevation", 2);
        builder.AddComponentParameter(2, "Class", "pa-6 mb-4");
        builder.AddComponentParameter(3, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
