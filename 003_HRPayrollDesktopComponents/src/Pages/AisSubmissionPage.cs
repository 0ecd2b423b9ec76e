/*
 * Lets a user pick a year of assessment, preview each employee's income totals for that year, and
 * write an AIS submission file to the desktop. BuildRenderTree draws the page from shared fields:
 * the year field, the busy flags that disable the buttons and show spinners, and the preview rows
 * with their year. PreviewAis loads every employee, filters each one's payroll entries through
 * GetFinalizedEntries, sums them into one AisPreviewRow each, and fills _previewData, which the
 * table and its footer totals then read. GenerateAisFile runs separately from the preview: it asks
 * the tax form service for the file bytes of the chosen year and saves them. A preview does not
 * need to come first.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace HRPayroll.Desktop.Components.Pages;

/// <summary>
/// The page is reached at /tax/ais and renders itself through BuildRenderTree instead of a markup
/// template.
/// </summary>
[Route("/tax/ais")]
public class AisSubmissionPage : ComponentBase
{
    /// <summary>
    /// The framework sets these injected services before the page renders, which is why each starts
    /// as null!. The two repositories serve only the preview, the tax form service only the file
    /// generation, and the snackbar reports results for both.
    /// </summary>
    [Inject] private IPayrollRepository PayrollRepo { get; set; } = null!;
    [Inject] private ISnackbar Snackbar { get; set; } = null!;
    [Inject] private IEmployeeRepository EmployeeRepo { get; set; } = null!;
    [Inject] private ITaxFormService TaxFormService { get; set; } = null!;

    /// <summary>
    /// Starts at the current calendar year. The numeric field keeps typed values within 2020 to
    /// 2099, and its ValueChanged callback writes the new value back here.
    /// </summary>
    private int _selectedYear = DateTime.Today.Year;
    /// <summary>
    /// The year the preview rows belong to, taken when a preview starts.
    /// </summary>
    private int _previewYear;
    /// <summary>
    /// Set while GenerateAisFile runs. The Generate button reads it to disable itself and show a
    /// spinner.
    /// </summary>
    private bool _generating;
    /// <summary>
    /// Set while PreviewAis runs, with the same effect on the Preview button.
    /// </summary>
    private bool _previewing;

    /// <summary>
    /// This list is never reassigned. It is cleared and refilled in place, and the table, the
    /// employee count and every footer sum read it on each render.
    /// </summary>
    private List<AisPreviewRow> _previewData = new();

    /// <summary>
    /// Holds one employee's display-only totals for the preview table. Every amount is a sum over
    /// that employee's Finalized or Paid entries for the previewed year.
    /// </summary>
    private class AisPreviewRow
    {
        public string EmployeeName { get; set; } = string.Empty;
        public string IdNumber { get; set; } = string.Empty;
        public decimal Salary { get; set; }
        public decimal Bonus { get; set; }
        public decimal Allowances { get; set; }
        public decimal EmployerCpf { get; set; }
        public decimal EmployeeCpf { get; set; }
        /// <summary>
        /// This class does not compute the value. PreviewAis fills it as salary plus bonus plus
        /// allowances.
        /// </summary>
        public decimal TotalIncome { get; set; }
    }

    /// <summary>
    /// Builds the component tree by hand. Each sequence number marks a fixed position in the code,
    /// and Blazor uses it to diff renders, so numbers must stay unique and unchanged inside each
    /// builder or fragment. They must not come from loop counters or data.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h4);
        builder.AddComponentParameter(2, "Class", "mb-4");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(title => title.AddContent(4, "AIS Submission")));
        builder.CloseComponent();
        // Plain whitespace markup between components, with no visible effect beyond spacing.
        builder.AddMarkupContent(5, "\n\n");

        builder.OpenComponent<MudPaper>(6);
        builder.AddComponentParameter(7, "Elevation", 2);
        builder.AddComponentParameter(8, "Class", "pa-4 mb-4");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(paper =>
        {
            // A fixed info banner. Nothing in it depends on the selected year or on the preview
            // state.
            paper.OpenComponent<MudAlert>(10);
            paper.AddComponentParameter(11, "Severity", Severity.Info);
            paper.AddComponentParameter(12, "Class", "mb-4");
            paper.AddAttribute(13, "ChildContent", (RenderFragment)(alert =>
            {
                // AddMarkupContent inserts its text as raw HTML and does not escape it. This is
                // why the strong tags in the next piece render as bold instead of showing as
                // literal text.
                alert.AddMarkupContent(14, "\n        Auto-Inclusion Scheme (AIS) allows employers to submit employment income information electronically to IRAS.\n        The submission deadline is ");
                alert.AddMarkupContent(15, "<strong>1 March</strong> each year. Upload the generated file to the\n        ");
                alert.OpenComponent<MudLink>(16);
                alert.AddComponentParameter(17, "Href", "https://www.iras.gov.sg/taxes/individual-income-tax/employers/auto-inclusion-scheme-(ais)");
                alert.AddComponentParameter(18, "Target", "_blank");
                alert.AddAttribute(19, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(20, "\n            IRAS AIS portal")));
                alert.CloseComponent();
                alert.AddMarkupContent(21, ".\n    ");
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(22, "\n\n    ");

            // The grid gives the year field 3 of 12 columns and the buttons 9 of 12 at medium
            // width and up. Below that, each item takes the full 12 and they stack.
            paper.OpenComponent<MudGrid>(23);
            paper.AddAttribute(24, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(25);
                grid.AddComponentParameter(26, "xs", 12);
                grid.AddComponentParameter(27, "md", 3);
                grid.AddAttribute(28, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudNumericField<int>>(29);
                    item.AddComponentParameter(30, "Label", "Year of Assessment");
                    item.AddComponentParameter(31, "Min", 2020);
                    item.AddComponentParameter(32, "Max", 2099);
                    item.AddComponentParameter(33, "Value", _selectedYear);
                    // Creating the callback with this as its receiver makes the page re-render
                    // after the value is stored.
                    item.AddComponentParameter(34, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _selectedYear = value));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(35, "\n        ");

                grid.OpenComponent<MudItem>(36);
                grid.AddComponentParameter(37, "xs", 12);
                grid.AddComponentParameter(38, "md", 9);
                // Aligning the flex content to the end pushes the buttons down to the bottom of
                // the numeric field.
                grid.AddComponentParameter(39, "Class", "d-flex align-end");
                grid.AddAttribute(40, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(41);
                    item.AddComponentParameter(42, "Row", true);
                    item.AddComponentParameter(43, "Spacing", 2);
                    item.AddAttribute(44, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudButton>(45);
                        stack.AddComponentParameter(46, "Variant", Variant.Outlined);
                        stack.AddComponentParameter(47, "Color", Color.Primary);
                        // StartIcon takes SVG inner markup as a string, and MudBlazor draws it
                        // before the button text.
                        stack.AddComponentParameter(48, "StartIcon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M19,3H5C3.89,3,3,3.9,3,5v14c0,1.1,0.89,2,2,2h14c1.1,0,2-0.9,2-2V5C21,3.9,20.11,3,19,3z M19,19H5V7h14V19z M13.5,13 c0,0.83-0.67,1.5-1.5,1.5s-1.5-0.67-1.5-1.5c0-0.83,0.67-1.5,1.5-1.5S13.5,12.17,13.5,13z M12,9c-2.73,0-5.06,1.66-6,4 c0.94,2.34,3.27,4,6,4s5.06-1.66,6-4C17.06,10.66,14.73,9,12,9z M12,15.5c-1.38,0-2.5-1.12-2.5-2.5c0-1.38,1.12-2.5,2.5-2.5 c1.38,0,2.5,1.12,2.5,2.5C14.5,14.38,13.38,15.5,12,15.5z\"/></g>");
                        // The callback wraps the async PreviewAis. Blazor re-renders the page when
                        // the returned task completes, and it is this re-render that shows the
                        // flag reset in the finally block.
                        stack.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviewAis));
                        // Disabling the button while a preview runs keeps a second click from
                        // starting another run that would clear the list under the first.
                        stack.AddComponentParameter(50, "Disabled", _previewing);
                        stack.AddAttribute(51, "ChildContent", (RenderFragment)(button =>
                        {
                            // This is checked on every render. The spinner therefore shows only
                            // between the early StateHasChanged in PreviewAis and that method's
                            // completion.
                            if (_previewing)
                            {
                                button.OpenComponent<MudProgressCircular>(52);
                                button.AddComponentParameter(53, "Size", Size.Small);
                                button.AddComponentParameter(54, "Indeterminate", true);
                                button.AddComponentParameter(55, "Class", "mr-2");
                                button.CloseComponent();
                            }
                            button.AddMarkupContent(56, "                    Preview\n                ");
                        }));
                        stack.CloseComponent();
                        stack.AddMarkupContent(57, "\n                ");

                        stack.OpenComponent<MudButton>(58);
                        stack.AddComponentParameter(59, "Variant", Variant.Filled);
                        stack.AddComponentParameter(60, "Color", Color.Primary);
                        stack.AddComponentParameter(61, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 9h-4V3H9v6H5l7 7 7-7zM5 18v2h14v-2H5z\"/>");
                        // Runs GenerateAisFile. It uses whatever year is currently in the field,
                        // not the year of the preview shown.
                        stack.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAisFile));
                        stack.AddComponentParameter(63, "Disabled", _generating);
                        stack.AddAttribute(64, "ChildContent", (RenderFragment)(button =>
                        {
                            if (_generating)
                            {
                                button.OpenComponent<MudProgressCircular>(65);
                                button.AddComponentParameter(66, "Size", Size.Small);
                                button.AddComponentParameter(67, "Indeterminate", true);
                                button.AddComponentParameter(68, "Class", "mr-2");
                                button.CloseComponent();
                            }
                            button.AddMarkupContent(69, "                    Generate AIS File\n                ");
                        }));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();

        // The preview section is left out entirely when there are no rows. A run that finds
        // nothing is reported through the snackbar in PreviewAis instead.
        if (_previewData.Count > 0)
        {
            builder.OpenComponent<MudPaper>(70);
            builder.AddComponentParameter(71, "Elevation", 2);
            builder.AddComponentParameter(72, "Class", "pa-4 mb-4");
            builder.AddAttribute(73, "ChildContent", (RenderFragment)(paper =>
            {
                paper.OpenComponent<MudText>(74);
                paper.AddComponentParameter(75, "Typo", Typo.h6);
                paper.AddComponentParameter(76, "Class", "mb-3");
                paper.AddAttribute(77, "ChildContent", (RenderFragment)(text =>
                {
                    text.AddMarkupContent(78, "AIS Preview — ");
                    // This uses _previewYear, so the heading keeps naming the data's year even
                    // after the year field is changed without a new preview.
                    text.AddContent(79, _previewYear);
                    text.AddContent(80, " (");
                    // This counts rows, not employees on record. Employees skipped for having no
                    // qualifying entries are not included.
                    text.AddContent(81, _previewData.Count);
                    text.AddContent(82, " employees)");
                }));
                paper.CloseComponent();
                paper.AddMarkupContent(83, "\n        ");

                paper.OpenComponent<MudTable<AisPreviewRow>>(84);
                paper.AddComponentParameter(85, "Items", (IEnumerable<AisPreviewRow>)_previewData);
                paper.AddComponentParameter(86, "Hover", true);
                paper.AddComponentParameter(87, "Striped", true);
                paper.AddComponentParameter(88, "Dense", true);
                // Below the Sm breakpoint the table stacks its cells vertically. Each cell then
                // shows its DataLabel as a caption.
                paper.AddComponentParameter(89, "Breakpoint", Breakpoint.Sm);
                paper.AddComponentParameter(90, "FixedHeader", true);
                // Together with FixedHeader, the fixed height makes the body scroll inside 400px
                // while the header stays in view.
                paper.AddComponentParameter(91, "Height", "400px");
                // The column order here must match the cells in RowTemplate and FooterContent. If
                // one is reordered, the other two must follow, or the values will sit under the
                // wrong headings.
                paper.AddAttribute(92, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(93);
                    header.AddAttribute(94, "ChildContent", (RenderFragment)(cell => cell.AddContent(95, "Employee")));
                    header.CloseComponent();
                    header.AddMarkupContent(96, "\n                ");
                    header.OpenComponent<MudTh>(97);
                    header.AddAttribute(98, "ChildContent", (RenderFragment)(cell => cell.AddContent(99, "ID")));
                    header.CloseComponent();
                    header.AddMarkupContent(100, "\n                ");
                    header.OpenComponent<MudTh>(101);
                    header.AddComponentParameter(102, "Style", "text-align:right");
                    header.AddAttribute(103, "ChildContent", (RenderFragment)(cell => cell.AddContent(104, "Salary")));
                    header.CloseComponent();
                    header.AddMarkupContent(105, "\n                ");
                    header.OpenComponent<MudTh>(106);
                    header.AddComponentParameter(107, "Style", "text-align:right");
                    header.AddAttribute(108, "ChildContent", (RenderFragment)(cell => cell.AddContent(109, "Bonus")));
                    header.CloseComponent();
                    header.AddMarkupContent(110, "\n                ");
                    header.OpenComponent<MudTh>(111);
                    header.AddComponentParameter(112, "Style", "text-align:right");
                    header.AddAttribute(113, "ChildContent", (RenderFragment)(cell => cell.AddContent(114, "Allowances")));
                    header.CloseComponent();
                    header.AddMarkupContent(115, "\n                ");
                    header.OpenComponent<MudTh>(116);
                    header.AddComponentParameter(117, "Style", "text-align:right");
                    header.AddAttribute(118, "ChildContent", (RenderFragment)(cell => cell.AddContent(119, "Employer CPF")));
                    header.CloseComponent();
                    header.AddMarkupContent(120, "\n                ");
                    header.OpenComponent<MudTh>(121);
                    header.AddComponentParameter(122, "Style", "text-align:right");
                    header.AddAttribute(123, "ChildContent", (RenderFragment)(cell => cell.AddContent(124, "Employee CPF")));
                    header.CloseComponent();
                    header.AddMarkupContent(125, "\n                ");
                    header.OpenComponent<MudTh>(126);
                    header.AddComponentParameter(127, "Style", "text-align:right");
                    header.AddAttribute(128, "ChildContent", (RenderFragment)(cell => cell.AddContent(129, "Total Income")));
                    header.CloseComponent();
                }));
                // MudTable calls this template once per item in Items. Each call gets its own
                // fragment, so the same sequence numbers can be reused for every row.
                paper.AddAttribute(130, "RowTemplate", (RenderFragment<AisPreviewRow>)(row => cells =>
                {
                    cells.OpenComponent<MudTd>(131);
                    cells.AddComponentParameter(132, "DataLabel", "Employee");
                    cells.AddAttribute(133, "ChildContent", (RenderFragment)(cell => cell.AddContent(134, row.EmployeeName)));
                    cells.CloseComponent();
                    cells.AddMarkupContent(135, "\n                ");
                    cells.OpenComponent<MudTd>(136);
                    cells.AddComponentParameter(137, "DataLabel", "ID");
                    cells.AddAttribute(138, "ChildContent", (RenderFragment)(cell => cell.AddContent(139, row.IdNumber)));
                    cells.CloseComponent();
                    cells.AddMarkupContent(140, "\n                ");
                    cells.OpenComponent<MudTd>(141);
                    cells.AddComponentParameter(142, "DataLabel", "Salary");
                    cells.AddComponentParameter(143, "Style", "text-align:right");
                    // The "N2" format groups thousands and keeps two decimals under the current
                    // culture. For example, 60000 shows as "60,000.00" under an English culture.
                    cells.AddAttribute(144, "ChildContent", (RenderFragment)(cell => cell.AddContent(145, row.Salary.ToString("N2"))));
                    cells.CloseComponent();
                    cells.AddMarkupContent(146, "\n                ");
                    cells.OpenComponent<MudTd>(147);
                    cells.AddComponentParameter(148, "DataLabel", "Bonus");
                    cells.AddComponentParameter(149, "Style", "text-align:right");
                    cells.AddAttribute(150, "ChildContent", (RenderFragment)(cell => cell.AddContent(151, row.Bonus.ToString("N2"))));
                    cells.CloseComponent();
                    cells.AddMarkupContent(152, "\n                ");
                    cells.OpenComponent<MudTd>(153);
                    cells.AddComponentParameter(154, "DataLabel", "Allowances");
                    cells.AddComponentParameter(155, "Style", "text-align:right");
                    cells.AddAttribute(156, "ChildContent", (RenderFragment)(cell => cell.AddContent(157, row.Allowances.ToString("N2"))));
                    cells.CloseComponent();
                    cells.AddMarkupContent(158, "\n                ");
                    cells.OpenComponent<MudTd>(159);
                    cells.AddComponentParameter(160, "DataLabel", "Employer CPF");
                    cells.AddComponentParameter(161, "Style", "text-align:right");
                    cells.AddAttribute(162, "ChildContent", (RenderFragment)(cell => cell.AddContent(163, row.EmployerCpf.ToString("N2"))));
                    cells.CloseComponent();
                    cells.AddMarkupContent(164, "\n                ");
                    cells.OpenComponent<MudTd>(165);
                    cells.AddComponentParameter(166, "DataLabel", "Employee CPF");
                    cells.AddComponentParameter(167, "Style", "text-align:right");
                    cells.AddAttribute(168, "ChildContent", (RenderFragment)(cell => cell.AddContent(169, row.EmployeeCpf.ToString("N2"))));
                    cells.CloseComponent();
                    cells.AddMarkupContent(170, "\n                ");
                    cells.OpenComponent<MudTd>(171);
                    cells.AddComponentParameter(172, "DataLabel", "Total Income");
                    cells.AddComponentParameter(173, "Style", "text-align:right");
                    cells.AddAttribute(174, "ChildContent", (RenderFragment)(cell =>
                    {
                        // The total cell is wrapped in a strong element, so it is the only bold
                        // value in each row.
                        cell.OpenElement(175, "strong");
                        cell.AddContent(176, row.TotalIncome.ToString("N2"));
                        cell.CloseElement();
                    }));
                    cells.CloseComponent();
                }));
                // The footer holds eight columns, matching the eight headers: one cell spanning
                // two columns for the label, then six sums.
                paper.AddAttribute(177, "FooterContent", (RenderFragment)(footer =>
                {
                    footer.OpenComponent<MudTd>(178);
                    // Spanning two columns covers Employee and ID, so the first sum lines up under
                    // Salary.
                    footer.AddComponentParameter(179, "colspan", "2");
                    footer.AddAttribute(180, "ChildContent", (RenderFragment)(cell => cell.AddMarkupContent(181, "<strong>Total</strong>")));
                    footer.CloseComponent();
                    footer.AddMarkupContent(182, "\n                ");
                    footer.OpenComponent<MudTd>(183);
                    footer.AddComponentParameter(184, "Style", "text-align:right");
                    footer.AddAttribute(185, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(186, "strong");
                        // Each footer sum walks all rows again on every render. With 200 rows, the
                        // six footer cells make 1,200 row reads per render.
                        cell.AddContent(187, _previewData.Sum(r => r.Salary).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                    footer.AddMarkupContent(188, "\n                ");
                    footer.OpenComponent<MudTd>(189);
                    footer.AddComponentParameter(190, "Style", "text-align:right");
                    footer.AddAttribute(191, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(192, "strong");
                        cell.AddContent(193, _previewData.Sum(r => r.Bonus).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                    footer.AddMarkupContent(194, "\n                ");
                    footer.OpenComponent<MudTd>(195);
                    footer.AddComponentParameter(196, "Style", "text-align:right");
                    footer.AddAttribute(197, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(198, "strong");
                        cell.AddContent(199, _previewData.Sum(r => r.Allowances).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                    footer.AddMarkupContent(200, "\n                ");
                    footer.OpenComponent<MudTd>(201);
                    footer.AddComponentParameter(202, "Style", "text-align:right");
                    footer.AddAttribute(203, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(204, "strong");
                        cell.AddContent(205, _previewData.Sum(r => r.EmployerCpf).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                    footer.AddMarkupContent(206, "\n                ");
                    footer.OpenComponent<MudTd>(207);
                    footer.AddComponentParameter(208, "Style", "text-align:right");
                    footer.AddAttribute(209, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(210, "strong");
                        cell.AddContent(211, _previewData.Sum(r => r.EmployeeCpf).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                    footer.AddMarkupContent(212, "\n                ");
                    footer.OpenComponent<MudTd>(213);
                    footer.AddComponentParameter(214, "Style", "text-align:right");
                    footer.AddAttribute(215, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenElement(216, "strong");
                        // This adds up the per-row TotalIncome values, so it matches the salary,
                        // bonus and allowances footer columns added together, as in PreviewAis.
                        cell.AddContent(217, _previewData.Sum(r => r.TotalIncome).ToString("N2"));
                        cell.CloseElement();
                    }));
                    footer.CloseComponent();
                }));
                paper.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // The checklist is fixed text and is not computed from any data. Each item gets the same
        // icon markup and the success colour whatever the actual state.
        builder.OpenComponent<MudPaper>(218);
        builder.AddComponentParameter(219, "Elevation", 2);
        builder.AddComponentParameter(220, "Class", "pa-4");
        builder.AddAttribute(221, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(222);
            paper.AddComponentParameter(223, "Typo", Typo.h6);
            paper.AddComponentParameter(224, "Class", "mb-3");
            paper.AddAttribute(225, "ChildContent", (RenderFragment)(text => text.AddContent(226, "Submission Checklist")));
            paper.CloseComponent();
            paper.AddMarkupContent(227, "\n    ");

            // The items carry no values. The list is only displayed and is never used for
            // selection.
            paper.OpenComponent<MudList<string>>(228);
            paper.AddComponentParameter(229, "Dense", true);
            paper.AddAttribute(230, "ChildContent", (RenderFragment)(list =>
            {
                list.OpenComponent<MudListItem<string>>(231);
                list.AddComponentParameter(232, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(233, "IconColor", Color.Success);
                list.AddComponentParameter(234, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(235, "\n            All employees have finalized payroll for the assessment year\n        ")));
                list.CloseComponent();
                list.AddMarkupContent(236, "\n        ");

                list.OpenComponent<MudListItem<string>>(237);
                list.AddComponentParameter(238, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(239, "IconColor", Color.Success);
                list.AddComponentParameter(240, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(241, "\n            IR8A forms generated and reviewed\n        ")));
                list.CloseComponent();
                list.AddMarkupContent(242, "\n        ");

                list.OpenComponent<MudListItem<string>>(243);
                list.AddComponentParameter(244, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(245, "IconColor", Color.Success);
                list.AddComponentParameter(246, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(247, "\n            IR8S forms generated for employees with excess CPF (if applicable)\n        ")));
                list.CloseComponent();
                list.AddMarkupContent(248, "\n        ");

                list.OpenComponent<MudListItem<string>>(249);
                list.AddComponentParameter(250, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(251, "IconColor", Color.Success);
                list.AddComponentParameter(252, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(253, "\n            Appendix 8A/8B prepared for benefits-in-kind (if applicable)\n        ")));
                list.CloseComponent();
                list.AddMarkupContent(254, "\n        ");

                list.OpenComponent<MudListItem<string>>(255);
                list.AddComponentParameter(256, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(257, "IconColor", Color.Success);
                list.AddComponentParameter(258, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(259, "\n            Company UEN configured in Settings\n        ")));
                list.CloseComponent();
                list.AddMarkupContent(260, "\n        ");

                list.OpenComponent<MudListItem<string>>(261);
                list.AddComponentParameter(262, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm-2 15-5-5 1.41-1.41L10 14.17l7.59-7.59L19 8l-9 9z\"/>");
                list.AddComponentParameter(263, "IconColor", Color.Success);
                list.AddComponentParameter(264, "ChildContent", (RenderFragment)(item => item.AddMarkupContent(265, "\n            Upload generated file to IRAS AIS portal by 1 March\n        ")));
                list.CloseComponent();
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds one preview row per employee from that employee's finalized entries for the selected
    /// year. The previous rows are cleared first, so the table only ever shows a single run.
    /// </summary>
    private async Task PreviewAis()
    {
        // These steps run before the first await. The disabled button, the spinner and the hidden,
        // now-empty table all render through StateHasChanged before any repository call starts.
        _previewing = true;
        // GetFinalizedEntries reads this copy and not the field. Changing the year during a run
        // therefore cannot mix two years into one preview.
        _previewYear = _selectedYear;
        _previewData.Clear();
        StateHasChanged();

        try
        {
            // Employees who left during the year are included, as in the AIS file.
            var employees = await EmployeeRepo.GetAllAsync();

            // Rows are added in the order the repository returns employees. Nothing here sorts
            // them.
            foreach (var emp in employees)
            {
                // Employees are queried one at a time, so there is one repository round trip per
                // employee and the time grows with headcount.
                var entries = await GetFinalizedEntries(emp.Id);
                // Employees without qualifying entries get no row at all. The "(N employees)"
                // count can therefore be lower than the number of employees.
                if (entries.Count == 0) continue;

                // The Salary column also includes overtime and commission. For example, basic
                // 5,000, overtime 300 and commission 200 in one entry give 5,500 toward Salary for
                // that month.
                var totalSalary = entries.Sum(e => e.BasicSalary + e.OvertimeAmount + e.CommissionAmount);
                var totalBonus = entries.Sum(e => e.BonusAmount);
                // Fixed and variable allowances are merged into the single Allowances column.
                var totalAllowances = entries.Sum(e => e.TotalFixedAllowances + e.TotalVariableAllowances);
                var totalEmployerCpf = entries.Sum(e => e.EmployerCpf);
                var totalEmployeeCpf = entries.Sum(e => e.EmployeeCpf);
                // CPF is shown in its own columns and is neither added nor subtracted. For example,
                // 60,000 salary + 5,000 bonus + 2,400 allowances gives 67,400. If the formula
                // changes, the footer total changes with it, because the footer sums this column.
                var totalIncome = totalSalary + totalBonus + totalAllowances;

                // Rows are appended as they are built. A re-render during a later await can
                // already show the rows added so far.
                _previewData.Add(new AisPreviewRow
                {
                    EmployeeName = emp.FullName,
                    IdNumber = emp.IdDocumentNumber ?? emp.Nric ?? string.Empty,
                    Salary = totalSalary,
                    Bonus = totalBonus,
                    Allowances = totalAllowances,
                    EmployerCpf = totalEmployerCpf,
                    EmployeeCpf = totalEmployeeCpf,
                    TotalIncome = totalIncome
                });
            }

            // The table is hidden when the list is empty, so this message is the only sign that
            // the run finished with no results.
            if (_previewData.Count == 0)
            {
                Snackbar.Add($"No employees with finalized payroll entries found for {_previewYear}.", Severity.Info);
            }
        }
        catch (Exception ex)
        {
            // When an exception stops the loop, the rows added before it stay in _previewData. The
            // table can then show only part of the employees next to this error.
            Snackbar.Add($"Error: {ex.Message}", Severity.Error);
        }
        finally
        {
            // Running in finally means the Preview button is enabled again after both success and
            // failure.
            _previewing = false;
        }
    }

    private async Task GenerateAisFile()
    {
        // This does not touch _previewData. A file can be generated while a preview of any year is
        // on screen.
        _generating = true;
        StateHasChanged();

        try
        {
            // The year comes from the field at click time. The service returns a result that
            // carries either the file bytes or an error text.
            var result = await TaxFormService.GenerateAisSubmissionFileAsync(_selectedYear);

            if (result.IsSuccess)
            {
                // The file name is built from the year alone. Generating the same year twice
                // targets the same path.
                var fileName = $"AIS_Submission_{_selectedYear}.txt";
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                // The file goes to the current user's desktop folder. No save dialog is offered.
                var filePath = Path.Combine(desktopPath, fileName);

                // WriteAllBytesAsync creates the file or overwrites an existing one. The
                // null-forgiving Value! treats a successful result as always carrying the bytes.
                await File.WriteAllBytesAsync(filePath, result.Value!);
                Snackbar.Add($"AIS file saved to: {filePath}", Severity.Success);
            }
            else
            {
                // When the service gives no error text, a generic failure message is shown
                // instead.
                Snackbar.Add(result.Error ?? "Failed to generate AIS file.", Severity.Error);
            }
        }
        catch (Exception ex)
        {
            // This catches both service exceptions and file write errors, such as a desktop path
            // that cannot be written.
            Snackbar.Add($"Error: {ex.Message}", Severity.Error);
        }
        finally
        {
            // The finally block clears the flag whether the write succeeded or not. The re-render
            // after the callback then enables the Generate button again.
            _generating = false;
        }
    }

    /// <summary>
    /// Keeps only entries whose payroll run is Finalized or Paid, so draft or other runs never
    /// reach the preview totals. The year filter itself is delegated to the repository.
    /// </summary>
    private async Task<List<PayrollEntry>> GetFinalizedEntries(int employeeId)
    {
        // The year comes from _previewYear, which PreviewAis sets before it calls this method.
        // Called at any other time, this method would use the year of the last preview.
        var entries = await PayrollRepo.GetEntriesByEmployeeAsync(employeeId, _previewYear);
        // Each entry's PayrollRun is dereferenced here. A null run would throw, and PreviewAis's
        // catch would report it through the snackbar.
        return entries
            .Where(e => e.PayrollRun.Status is PayrollStatus.Finalized or PayrollStatus.Paid)
            .ToList();
    }
}
