/*
 * Shows every payroll run as a read-only MudBlazor table at /payroll/history. On initialization
 * the page loads all runs through the injected repository and sorts them newest period first. It
 * then turns each run into a PayrollHistoryRow holding display-ready values. BuildRenderTree draws
 * the header, one row per item and a status chip colored by GetStatusColor. The _loading flag
 * starts true, so the first render, made before the data arrives, shows the table's loading state
 * over an empty list. Clearing the flag after the list is assigned lets the re-render that follows
 * the awaited initialization show the rows.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace HRPayroll.Web.Components.Pages;

[Route("/payroll/history")]
public class PayrollHistoryPage : ComponentBase
{
    /// <summary>
    /// Filled by dependency injection before OnInitializedAsync runs; the null! initializer only
    /// silences the nullable warning until then.
    /// </summary>
    [Inject] private IPayrollRepository PayrollRepo { get; set; } = null!;

    /// <summary>
    /// Starts empty so the first render has a list to bind; OnInitializedAsync replaces it with a
    /// new list instead of adding to this one.
    /// </summary>
    private List<PayrollHistoryRow> _history = [];
    /// <summary>
    /// True until OnInitializedAsync has assigned _history; passed straight to the table's Loading
    /// parameter.
    /// </summary>
    private bool _loading = true;

    /// <summary>
    /// The render tree is built by hand, and each sequence number is a fixed literal in source
    /// order that Blazor's diffing uses to match frames between renders, so an added frame needs
    /// its own unique number rather than a renumbering of the others.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h4);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(4, "Payroll History")));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n\n");
        builder.OpenComponent<MudPaper>(6);
        builder.AddComponentParameter(7, "Elevation", 2);
        builder.AddComponentParameter(8, "Class", "pa-4");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudTable<PayrollHistoryRow>>(10);
            // Passes whatever list _history holds at render time, so once OnInitializedAsync swaps
            // in the loaded list, the next render gives the table those rows.
            paper.AddComponentParameter(11, "Items", (IEnumerable<PayrollHistoryRow>)_history);
            paper.AddComponentParameter(12, "Hover", true);
            paper.AddComponentParameter(13, "Striped", true);
            paper.AddComponentParameter(14, "Dense", true);
            paper.AddComponentParameter(15, "Loading", _loading);
            paper.AddAttribute(16, "HeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudTh>(17);
                header.AddAttribute(18, "ChildContent", (RenderFragment)(cell => cell.AddContent(19, "Period")));
                header.CloseComponent();
                header.AddMarkupContent(20, "\n            ");
                header.OpenComponent<MudTh>(21);
                header.AddAttribute(22, "ChildContent", (RenderFragment)(cell => cell.AddContent(23, "Run Date")));
                header.CloseComponent();
                header.AddMarkupContent(24, "\n            ");
                header.OpenComponent<MudTh>(25);
                header.AddAttribute(26, "ChildContent", (RenderFragment)(cell => cell.AddContent(27, "Employees")));
                header.CloseComponent();
                header.AddMarkupContent(28, "\n            ");
                header.OpenComponent<MudTh>(29);
                header.AddAttribute(30, "ChildContent", (RenderFragment)(cell => cell.AddContent(31, "Total Gross")));
                header.CloseComponent();
                header.AddMarkupContent(32, "\n            ");
                header.OpenComponent<MudTh>(33);
                header.AddAttribute(34, "ChildContent", (RenderFragment)(cell => cell.AddContent(35, "Total CPF (EE)")));
                header.CloseComponent();
                header.AddMarkupContent(36, "\n            ");
                header.OpenComponent<MudTh>(37);
                header.AddAttribute(38, "ChildContent", (RenderFragment)(cell => cell.AddContent(39, "Total CPF (ER)")));
                header.CloseComponent();
                header.AddMarkupContent(40, "\n            ");
                header.OpenComponent<MudTh>(41);
                header.AddAttribute(42, "ChildContent", (RenderFragment)(cell => cell.AddContent(43, "Total Net")));
                header.CloseComponent();
                header.AddMarkupContent(44, "\n            ");
                header.OpenComponent<MudTh>(45);
                header.AddAttribute(46, "ChildContent", (RenderFragment)(cell => cell.AddContent(47, "Status")));
                header.CloseComponent();
            }));
            // Invoked once for each item in Items; row is that item's record and line is the
            // builder for its cells.
            paper.AddAttribute(48, "RowTemplate", (RenderFragment<PayrollHistoryRow>)(row => line =>
            {
                line.OpenComponent<MudTd>(49);
                line.AddComponentParameter(50, "DataLabel", "Period");
                line.AddAttribute(51, "ChildContent", (RenderFragment)(cell => cell.AddContent(52, row.Period)));
                line.CloseComponent();
                line.AddMarkupContent(53, "\n            ");
                line.OpenComponent<MudTd>(54);
                line.AddComponentParameter(55, "DataLabel", "Run Date");
                // Formatted with the current culture: two-digit day, abbreviated month name and
                // four-digit year.
                line.AddAttribute(56, "ChildContent", (RenderFragment)(cell => cell.AddContent(57, row.RunDate.ToString("dd MMM yyyy"))));
                line.CloseComponent();
                line.AddMarkupContent(58, "\n            ");
                line.OpenComponent<MudTd>(59);
                line.AddComponentParameter(60, "DataLabel", "Employees");
                line.AddAttribute(61, "ChildContent", (RenderFragment)(cell => cell.AddContent(62, row.EmployeeCount)));
                line.CloseComponent();
                line.AddMarkupContent(63, "\n            ");
                line.OpenComponent<MudTd>(64);
                line.AddComponentParameter(65, "DataLabel", "Total Gross");
                // N2 gives two decimals with group separators in the current culture, so 1234.5
                // shows as 1,234.50 under an English culture; the two CPF columns and the net
                // column use the same format.
                line.AddAttribute(66, "ChildContent", (RenderFragment)(cell => cell.AddContent(67, row.TotalGross.ToString("N2"))));
                line.CloseComponent();
                line.AddMarkupContent(68, "\n            ");
                line.OpenComponent<MudTd>(69);
                line.AddComponentParameter(70, "DataLabel", "EE CPF");
                line.AddAttribute(71, "ChildContent", (RenderFragment)(cell => cell.AddContent(72, row.TotalEeCpf.ToString("N2"))));
                line.CloseComponent();
                line.AddMarkupContent(73, "\n            ");
                line.OpenComponent<MudTd>(74);
                line.AddComponentParameter(75, "DataLabel", "ER CPF");
                line.AddAttribute(76, "ChildContent", (RenderFragment)(cell => cell.AddContent(77, row.TotalErCpf.ToString("N2"))));
                line.CloseComponent();
                line.AddMarkupContent(78, "\n            ");
                line.OpenComponent<MudTd>(79);
                line.AddComponentParameter(80, "DataLabel", "Total Net");
                line.AddAttribute(81, "ChildContent", (RenderFragment)(cell => cell.AddContent(82, row.TotalNet.ToString("N2"))));
                line.CloseComponent();
                line.AddMarkupContent(83, "\n            ");
                line.OpenComponent<MudTd>(84);
                line.AddComponentParameter(85, "DataLabel", "Status");
                line.AddAttribute(86, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenComponent<MudChip<string>>(87);
                    // The chip color comes from the status text, and any status not listed in
                    // GetStatusColor falls back to the default color.
                    cell.AddComponentParameter(88, "Color", (Color?)GetStatusColor(row.Status));
                    cell.AddComponentParameter(89, "Size", (Size?)Size.Small);
                    cell.AddAttribute(90, "ChildContent", (RenderFragment)(chip => chip.AddContent(91, row.Status)));
                    cell.CloseComponent();
                }));
                line.CloseComponent();
            }));
            // Shown by the table in place of rows when Items has nothing to display.
            paper.AddAttribute(92, "NoRecordsContent", (RenderFragment)(empty =>
            {
                empty.OpenComponent<MudText>(93);
                empty.AddComponentParameter(94, "Class", "pa-4");
                empty.AddAttribute(95, "ChildContent", (RenderFragment)(text =>
                    text.AddContent(96, "No payroll runs found. Go to \"Run Payroll\" to process your first payroll.")));
                empty.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Fetches every run with no filtering or paging, so the whole history is held in memory
        // and rendered.
        var runs = await PayrollRepo.GetAllAsync();
        // Sorts by year and then by month, both descending, so the newest period comes first; runs
        // that share a period keep the order the repository returned, because LINQ ordering is
        // stable. Period becomes the current culture's abbreviated month name followed by the
        // year, so month 3 gives "Mar" under an English culture, and Status becomes the enum
        // member's name as text, which GetStatusColor then matches.
        _history = runs
            .OrderByDescending(r => r.PayrollPeriodYear)
            .ThenByDescending(r => r.PayrollPeriodMonth)
            .Select(r => new PayrollHistoryRow(
                $"{System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(r.PayrollPeriodMonth)} {r.PayrollPeriodYear}",
                r.RunDate,
                r.EmployeeCount,
                r.TotalGrossPay,
                r.TotalEmployeeCpf,
                r.TotalEmployerCpf,
                r.TotalNetPay,
                r.Status.ToString()))
            .ToList();
        // Cleared only after _history is assigned, so the re-render Blazor performs when this
        // method completes shows the rows instead of the loading state.
        _loading = false;
    }

    /// <summary>
    /// Compares against exact, case-sensitive enum member names as produced by ToString; any other
    /// text maps to Color.Default, the same color Draft gets.
    /// </summary>
    private Color GetStatusColor(string status) => status switch
    {
        "Finalized" => Color.Success,
        "Paid" => Color.Primary,
        "Calculated" => Color.Warning,
        "Draft" => Color.Default,
        _ => Color.Default
    };

    /// <summary>
    /// Display-only projection of a payroll run: the amounts stay decimal and are formatted at
    /// render time, while Period and Status are already turned into text.
    /// </summary>
    private record PayrollHistoryRow(string Period, DateTime RunDate, int EmployeeCount,
        decimal TotalGross, decimal TotalEeCpf, decimal TotalErCpf, decimal TotalNet, string Status);
}
