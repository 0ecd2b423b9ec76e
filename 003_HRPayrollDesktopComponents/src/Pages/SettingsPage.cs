/*
 * When the page opens it loads the current company and one company setting, then lets the user
 * edit them. Save writes them back through the repositories in a single unit-of-work save. The
 * update check runs in the same initialisation, after the company fields are loaded, and its
 * answer or failure becomes one line of text. Save also copies the new name into the current user
 * service, so other views show it.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Quaverix.UpdateClient;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// Company Info (name, UEN, address and the CPF submission number that the AIS and CPF files
/// need) and the answer of the update check.
/// </summary>
[Route("/settings")]
public class SettingsPage : ComponentBase
{
    /// <summary>
    /// Key of the single key-and-value row that holds the submission number.
    /// </summary>
    private const string CpfSubmissionNumberKey = "Cpf:SubmissionNumber";

    [Inject] private ICurrentUserService CurrentUser { get; set; } = null!;
    [Inject] private IRepository<Company> CompanyRepo { get; set; } = null!;
    [Inject] private IRepository<CompanySetting> SettingRepo { get; set; } = null!;
    [Inject] private IUnitOfWork UnitOfWork { get; set; } = null!;
    [Inject] private IUpdateService UpdateService { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;

    private Company? _company;
    private string _name = "";
    private string _uen = "";
    private string _address = "";
    private string _csn = "";
    private string _updateStatus = "Checking for updates…";

    protected override async Task OnInitializedAsync()
    {
        // A missing CompanyId becomes 0 through GetValueOrDefault. If no company is found,
        // _company stays null, the fields start empty and the Save button is disabled.
        _company = await CompanyRepo.GetByIdAsync(CurrentUser.CompanyId.GetValueOrDefault());
        _name = _company?.Name ?? "";
        _uen = _company?.Uen ?? "";
        _address = _company?.Address ?? "";
        // Only the first matching row is read; when there is none, the field starts empty.
        _csn = (await SettingRepo.FindAsync(s => s.Key == CpfSubmissionNumberKey)).FirstOrDefault()?.Value ?? "";

        // A failed check is caught here, so it only changes the status line and the company fields
        // still render.
        try
        {
            var update = await UpdateService.CheckForUpdateAsync();
            // A null answer means there is no newer version. Otherwise, version 2.1 with
            // ForceUpdate set reads "Version 2.1 is available and required."
            _updateStatus = update is null
                ? "This is the latest version."
                : $"Version {update.Version} is available{(update.ForceUpdate ? " and required" : "")}.";
        }
        catch (Exception ex)
        {
            _updateStatus = $"The update server could not be reached: {ex.Message}";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        FormFields.Heading(builder, 0, "Settings");
        FormFields.Card(builder, 1, card =>
        {
            FormFields.Heading(card, 2, "Company Info", Typo.h6);
            FormFields.TextField(card, 3, this, "Company Name", _name, v => _name = v);
            FormFields.TextField(card, 4, this, "UEN", _uen, v => _uen = v);
            FormFields.TextField(card, 5, this, "Address", _address, v => _address = v);
            FormFields.TextField(card, 6, this, "CPF Submission Number (UEN + payment type + serial, e.g. 201912345KPTE01)", _csn, v => _csn = v);
            FormFields.Button(card, 7, this, "Save", Save, disabled: _company is null);
        });
        FormFields.Card(builder, 8, card =>
        {
            FormFields.Heading(card, 9, "Updates", Typo.h6);
            card.OpenComponent<MudText>(10);
            card.AddComponentParameter(11, "ChildContent", (RenderFragment)(t => t.AddContent(12, _updateStatus)));
            card.CloseComponent();
        });
    }

    private async Task Save()
    {
        // The button is disabled while _company is null, so Save only runs once a company has been
        // loaded.
        _company!.Name = _name.Trim();
        _company.Uen = _uen.Trim();
        _company.Address = _address.Trim();
        await CompanyRepo.UpdateAsync(_company);

        var setting = (await SettingRepo.FindAsync(s => s.Key == CpfSubmissionNumberKey)).FirstOrDefault();
        // The first save adds the row and later saves change the row found here. SaveChangesAsync
        // below writes both cases.
        if (setting is null)
            await SettingRepo.AddAsync(new CompanySetting { Key = CpfSubmissionNumberKey, Value = _csn.Trim() });
        else
            setting.Value = _csn.Trim();

        await UnitOfWork.SaveChangesAsync();
        // This runs only after the save returns, so a save that throws leaves
        // CurrentUser.CompanyName unchanged.
        CurrentUser.CompanyName = _company.Name;
        Snackbar.Add("Settings saved.", Severity.Success);
    }
}
