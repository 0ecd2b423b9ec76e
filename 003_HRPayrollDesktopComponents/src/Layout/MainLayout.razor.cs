/*
 * Frames authenticated pages with a themed app bar, a navigation drawer and a main area, after
 * first checking the license and loading the user's companies. OnInitializedAsync validates the
 * license while BuildRenderTree shows only a full-screen spinner; an invalid result or any
 * exception sends the user to /license, and otherwise the company list is loaded before the
 * spinner is cleared. An update check then starts without being awaited and pushes its result into
 * the UI through InvokeAsync. BuildRenderTree hands the app bar and the main area to BuildAppBar
 * and BuildMainContent, which read the shared license, update, company and drawer fields.
 * Unauthenticated users are redirected to /lock or /login instead of seeing content.
 */
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Desktop.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Layout;

public class MainLayout : LayoutComponentBase
{
    private const string MenuIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 18h18v-2H3v2zm0-5h18v-2H3v2zm0-7v2h18V6H3z\"/>";
    private const string NotificationsIcon = "<path d=\"M12 22c1.1 0 2-.9 2-2h-4c0 1.1.89 2 2 2zm6-6v-5c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2z\"/>";
    private const string LogoutIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>";

    [Inject] private LocalAuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private Quaverix.UpdateClient.IUpdateService UpdateService { get; set; } = default!;
    [Inject] private Quaverix.UpdateClient.ILicenseService LicenseService { get; set; } = default!;
    [Inject] private IAuthenticationService AuthService { get; set; } = default!;
    [Inject] private ICurrentUserService CurrentUser { get; set; } = default!;

    /// <summary>
    /// Logs the current user out and sends them to the login screen.
    /// </summary>
    private async Task Logout()
    {
        // Logout is awaited first, then the auth state is re-broadcast so AuthorizeView
        // re-evaluates, and only then does the user get the snackbar and the move to /login.
        await AuthService.LogoutAsync();
        AuthStateProvider.NotifyAuthenticationStateChanged();
        Snackbar.Add("Signed out.", Severity.Info);
        Navigation.NavigateTo("/login");
    }
    [Inject] private ISessionStore SessionStore { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// _drawerOpen is changed both by the menu button through ToggleDrawer and by the drawer itself
    /// through OpenChanged, which keeps the two in step.
    /// </summary>
    private bool _drawerOpen = true;
    /// <summary>
    /// _checkingLicense starts true, so the first render shows only the spinner; OnInitializedAsync
    /// clears it in a finally block, so it is cleared even after a redirect to /license.
    /// </summary>
    private bool _checkingLicense = true;
    /// <summary>
    /// Set when the update banner's close icon is clicked and never reset, so the banner stays
    /// hidden for the lifetime of this layout instance.
    /// </summary>
    private bool _updateDismissed;
    private Quaverix.UpdateClient.Models.LicenseResult? _licenseResult;
    private Quaverix.UpdateClient.Models.UpdateManifest? _updateAvailable;
    /// <summary>
    /// The count of entries chooses the app bar control: more than one gives a company selector,
    /// exactly one gives a link button showing that company's name, and none shows nothing.
    /// </summary>
    private List<CompanyDto> _companies = new();

    private readonly MudTheme _theme = new()
    {
        PaletteLight = new PaletteLight
        {
            Primary = "#1565C0",
            Secondary = "#00897B",
            AppbarBackground = "#1565C0",
            Background = "#F5F5F5",
            DrawerBackground = "#FFFFFF",
            Surface = "#FFFFFF",
        },
        Typography = new Typography
        {
            Default = new DefaultTypography
            {
                FontFamily = new[] { "Inter", "Helvetica Neue", "Arial", "sans-serif" },
            },
        },
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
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

        // While the license check is pending, only the providers and a centred spinner are
        // rendered and the method returns early, so neither the authorized layout nor the redirect
        // logic runs yet.
        if (_checkingLicense)
        {
            builder.OpenComponent<MudContainer>(8);
            builder.AddComponentParameter(9, "MaxWidth", MaxWidth.Small);
            builder.AddComponentParameter(10, "Class", "d-flex align-center justify-center");
            builder.AddComponentParameter(11, "Style", "min-height: 100vh;");
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(spinner =>
            {
                spinner.OpenComponent<MudProgressCircular>(13);
                spinner.AddComponentParameter(14, "Color", Color.Primary);
                spinner.AddComponentParameter(15, "Indeterminate", true);
                spinner.AddComponentParameter(16, "Size", Size.Large);
                spinner.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // AuthorizeView chooses between the full layout and the redirect fragment from the current
        // authentication state; the NotifyAuthenticationStateChanged calls in this class make it
        // choose again.
        builder.OpenComponent<AuthorizeView>(17);
        builder.AddComponentParameter(18, "Authorized", (RenderFragment<AuthenticationState>)(context => layout =>
        {
            layout.OpenComponent<MudLayout>(19);
            layout.AddComponentParameter(20, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<MudAppBar>(21);
                content.AddComponentParameter(22, "Elevation", 1);
                content.AddComponentParameter(23, "Color", Color.Primary);
                content.AddComponentParameter(24, "ChildContent", (RenderFragment)BuildAppBar);
                content.CloseComponent();
                content.AddMarkupContent(72, "\n\n                ");

                content.OpenComponent<MudDrawer>(73);
                content.AddComponentParameter(74, "ClipMode", DrawerClipMode.Always);
                content.AddComponentParameter(75, "Elevation", 2);
                content.AddComponentParameter(76, "Open", _drawerOpen);
                // OpenChanged writes the drawer's own open or close back into _drawerOpen, so the
                // next render does not undo it.
                content.AddComponentParameter(77, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { _drawerOpen = value; }));
                content.AddComponentParameter(78, "ChildContent", (RenderFragment)(drawer =>
                {
                    drawer.OpenComponent<NavMenu>(79);
                    drawer.CloseComponent();
                }));
                content.CloseComponent();
                content.AddMarkupContent(80, "\n\n                ");

                content.OpenComponent<MudMainContent>(81);
                content.AddComponentParameter(82, "Class", "pt-16");
                content.AddComponentParameter(83, "ChildContent", (RenderFragment)BuildMainContent);
                content.CloseComponent();
            }));
            layout.CloseComponent();
        }));
        // This fragment renders nothing and only navigates: a pending shared session in the
        // session store leads to /lock, and any other unauthenticated state leads to /login.
        builder.AddComponentParameter(121, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => _ =>
        {
            if (SessionStore.HasPendingSharedSession)
            {
                Navigation.NavigateTo("/lock");
                return;
            }
            Navigation.NavigateTo("/login");
        }));
        builder.CloseComponent();
    }

    private void BuildAppBar(RenderTreeBuilder bar)
    {
        bar.OpenComponent<MudIconButton>(25);
        bar.AddComponentParameter(26, "Icon", MenuIcon);
        bar.AddComponentParameter(27, "Color", Color.Inherit);
        bar.AddComponentParameter(28, "Edge", Edge.Start);
        bar.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDrawer));
        bar.CloseComponent();
        bar.AddMarkupContent(30, "\n                    ");

        bar.OpenComponent<MudText>(31);
        bar.AddComponentParameter(32, "Typo", Typo.h6);
        bar.AddComponentParameter(33, "Class", "ml-3");
        bar.AddComponentParameter(34, "ChildContent", (RenderFragment)(title => title.AddContent(35, "Mass HR")));
        bar.CloseComponent();

        // With two companies a MudSelect is shown, bound to the current CompanyId (0 when that is
        // null). With one company a button linking to /companies is shown instead, and with zero
        // companies neither block runs.
        if (_companies.Count > 1)
        {
            bar.OpenComponent<MudSelect<int>>(36);
            bar.AddComponentParameter(37, "Value", CurrentUser.CompanyId.GetValueOrDefault());
            bar.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<int>(this, OnCompanyChanged));
            bar.AddComponentParameter(39, "Variant", Variant.Text);
            bar.AddComponentParameter(40, "Dense", true);
            bar.AddComponentParameter(41, "Class", "ml-4");
            bar.AddComponentParameter(42, "Style", "color: white; max-width: 250px;");
            bar.AddComponentParameter(43, "ChildContent", (RenderFragment)(items =>
            {
                foreach (var company in _companies)
                {
                    items.OpenComponent<MudSelectItem<int>>(44);
                    items.AddComponentParameter(45, "Value", company.Id);
                    // company is the foreach variable, which C# captures fresh for each iteration,
                    // so each item shows its own name.
                    items.AddComponentParameter(46, "ChildContent", (RenderFragment)(item => item.AddContent(47, company.Name)));
                    items.CloseComponent();
                }
            }));
            bar.CloseComponent();
        }
        else if (_companies.Count == 1)
        {
            bar.OpenComponent<MudButton>(48);
            bar.AddComponentParameter(49, "Variant", Variant.Text);
            bar.AddComponentParameter(50, "Color", Color.Inherit);
            bar.AddComponentParameter(51, "Class", "ml-4");
            bar.AddComponentParameter(52, "Style", "text-transform: none; opacity: 0.9;");
            bar.AddComponentParameter(53, "Href", "/companies");
            bar.AddComponentParameter(54, "ChildContent", (RenderFragment)(name => name.AddContent(55, _companies[0].Name)));
            bar.CloseComponent();
        }

        bar.OpenComponent<MudSpacer>(56);
        bar.CloseComponent();
        bar.AddMarkupContent(57, "\n                    ");

        bar.OpenComponent<MudText>(58);
        bar.AddComponentParameter(59, "Typo", Typo.body2);
        bar.AddComponentParameter(60, "Class", "mr-4");
        bar.AddComponentParameter(61, "ChildContent", (RenderFragment)(email => email.AddContent(62, CurrentUser.Email)));
        bar.CloseComponent();
        bar.AddMarkupContent(63, "\n                    ");

        bar.OpenComponent<MudIconButton>(64);
        bar.AddComponentParameter(65, "Icon", NotificationsIcon);
        bar.AddComponentParameter(66, "Color", Color.Inherit);
        bar.CloseComponent();
        bar.AddMarkupContent(67, "\n                    ");

        bar.OpenComponent<MudIconButton>(68);
        bar.AddComponentParameter(69, "Icon", LogoutIcon);
        bar.AddComponentParameter(70, "Color", Color.Inherit);
        bar.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Logout));
        bar.CloseComponent();
    }

    private void BuildMainContent(RenderTreeBuilder main)
    {
        // A null license result counts as not offline, so this warning appears only after a
        // validation that reports offline mode.
        if (_licenseResult?.IsOffline ?? false)
        {
            main.OpenComponent<MudAlert>(84);
            main.AddComponentParameter(85, "Severity", Severity.Warning);
            main.AddComponentParameter(86, "Variant", Variant.Filled);
            main.AddComponentParameter(87, "Dense", true);
            main.AddComponentParameter(88, "Class", "rounded-0");
            main.AddComponentParameter(89, "ChildContent", (RenderFragment)(alert =>
            {
                alert.AddMarkupContent(90, "\n                            License server unreachable — running in offline mode (");
                // The grace day count sits between two markup fragments; a value of 3 renders as
                // "... offline mode (3 day grace period)".
                alert.AddContent(91, _licenseResult!.GraceDaysRemaining);
                alert.AddMarkupContent(92, " day grace period)\n                        ");
            }));
            main.CloseComponent();
        }

        // The banner needs both an update that was found and no dismissal; ForceUpdate only
        // changes the wording, and both variants link to /settings.
        if (_updateAvailable is not null && !_updateDismissed)
        {
            main.OpenComponent<MudAlert>(93);
            main.AddComponentParameter(94, "Severity", Severity.Info);
            main.AddComponentParameter(95, "Variant", Variant.Filled);
            main.AddComponentParameter(96, "Dense", true);
            main.AddComponentParameter(97, "Class", "rounded-0");
            main.AddComponentParameter(98, "NoIcon", false);
            // The EventCallback re-renders the component after the flag is set, so the banner
            // disappears at once.
            main.AddComponentParameter(99, "CloseIconClicked", EventCallback.Factory.Create<MudAlert>(this, () => { _updateDismissed = true; }));
            main.AddComponentParameter(100, "ShowCloseIcon", true);
            main.AddComponentParameter(101, "ChildContent", (RenderFragment)(alert =>
            {
                if (_updateAvailable!.ForceUpdate)
                {
                    alert.OpenElement(102, "span");
                    alert.AddContent(103, "Update required: v");
                    alert.AddContent(104, _updateAvailable.Version);
                    alert.CloseElement();
                }
                else
                {
                    alert.OpenElement(105, "span");
                    alert.AddContent(106, "Update available: v");
                    alert.AddContent(107, _updateAvailable.Version);
                    alert.CloseElement();
                }

                alert.OpenComponent<MudButton>(108);
                alert.AddComponentParameter(109, "Variant", Variant.Text);
                alert.AddComponentParameter(110, "Color", Color.Inherit);
                alert.AddComponentParameter(111, "Size", Size.Small);
                alert.AddComponentParameter(112, "Class", "ml-2");
                alert.AddComponentParameter(113, "Href", "/settings");
                alert.AddComponentParameter(114, "ChildContent", (RenderFragment)(label => label.AddContent(115, "View Details")));
                alert.CloseComponent();
            }));
            main.CloseComponent();
        }

        main.OpenComponent<MudContainer>(116);
        main.AddComponentParameter(117, "MaxWidth", MaxWidth.ExtraLarge);
        main.AddComponentParameter(118, "Class", "mt-4 pb-6");
        // Body is rendered last, below any banners, inside an extra-large container.
        main.AddComponentParameter(119, "ChildContent", (RenderFragment)(body => body.AddContent(120, Body)));
        main.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The result is stored before the Valid check so that BuildMainContent can later read
            // its offline state and grace days.
            var licenseResult = await LicenseService.ValidateAsync();
            _licenseResult = licenseResult;

            if (!licenseResult.Valid)
            {
                Navigation.NavigateTo("/license");
                return;
            }

            // Companies are loaded only after a valid license; an exception here is caught by the
            // same handler and also sends the user to /license.
            var companies = await AuthService.GetUserCompaniesAsync();
            _companies = companies.ToList();
        }
        catch
        {
            // On any error during license validation, redirect to license page
            Navigation.NavigateTo("/license");
            return;
        }
        finally
        {
            // This runs on every path, including both early returns, so the spinner is cleared
            // once initialization ends.
            _checkingLicense = false;
        }

        // This line is reached only when the license is valid and the companies have loaded,
        // because both failure paths return first. The check is not awaited so the first full
        // render does not wait on the update server, and CheckForUpdatesAsync catches its own
        // exceptions.
        _ = CheckForUpdatesAsync();
    }

    private async Task CheckForUpdatesAsync()
    {
        try
        {
            // A null result means no update, and leaves the layout unchanged.
            var update = await UpdateService.CheckForUpdateAsync();
            if (update is not null)
            {
                _updateAvailable = update;
                // InvokeAsync routes the re-render through the component's dispatcher, because
                // this code resumes after OnInitializedAsync has already returned.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch
        {
            // Silent fail — no internet or server unreachable
        }
    }

    /// <summary>
    /// Bound to the app bar's menu button; the EventCallback re-renders the component after the
    /// flip.
    /// </summary>
    private void ToggleDrawer() => _drawerOpen = !_drawerOpen;

    private async Task OnCompanyChanged(int companyId)
    {
        // Choosing the company that is already active does nothing; if CompanyId is null, the
        // comparison is false and the switch goes ahead.
        if (companyId == CurrentUser.CompanyId) return;

        var result = await AuthService.SwitchCompanyAsync(companyId);
        if (result.IsSuccess)
        {
            // On success the auth state is re-broadcast so that AuthorizeView and its other
            // consumers read it again, then the app navigates to the root without a full page
            // reload.
            AuthStateProvider.NotifyAuthenticationStateChanged();
            Navigation.NavigateTo("/", forceLoad: false);
        }
        else
        {
            // A failed switch leaves the current company in place and shows the service's error,
            // or a fallback text when that error is null.
            Snackbar.Add(result.Error ?? "Failed to switch company.", Severity.Error);
        }
    }
}
