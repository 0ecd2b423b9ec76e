/*
 * Builds payslip PDFs for the employees in a payroll run. GenerateBatchPayslipsAsync loads the run
 * with its entries, gathers company details, leave balances and year-to-date totals for each
 * employee, and fills a PayslipDto. It passes that DTO to GeneratePayslipWithPasswordAsync, which
 * renders the layout through GeneratePayslipAsync and CreateDocument and then reopens the bytes
 * with PdfSharp to encrypt them. CreateDocument's header, content and footer composers draw the
 * QuestPDF page from the DTO alone. The only state shared between calls is the set of injected
 * repositories and services.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Shared.Helpers;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using PdfSharp.Pdf.IO;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// Implements IPdfGenerator with QuestPDF for layout and PdfSharp for encryption. Only the batch
/// method reads from the repositories; the single-payslip methods work purely from the DTO passed
/// in.
/// </summary>
public class QuestPdfPayslipGenerator : IPdfGenerator
{
    /// <summary>
    /// Supplies the payroll run with its entries and the four year-to-date sums used in the batch
    /// loop.
    /// </summary>
    private readonly IPayrollRepository _payrollRepo;
    private readonly IRepository<Company> _companyRepo;
    private readonly IRepository<CompanySetting> _companySettingRepo;
    private readonly ILeaveService _leaveService;
    /// <summary>
    /// Only the current user's CompanyId is read, to choose which company's name, UEN and address
    /// go on every payslip in the batch.
    /// </summary>
    private readonly ICurrentUserService _currentUser;

    public QuestPdfPayslipGenerator(
        IPayrollRepository payrollRepo,
        IRepository<Company> companyRepo,
        IRepository<CompanySetting> companySettingRepo,
        ILeaveService leaveService,
        ICurrentUserService currentUser)
    {
        _payrollRepo = payrollRepo;
        _companyRepo = companyRepo;
        _companySettingRepo = companySettingRepo;
        _leaveService = leaveService;
        _currentUser = currentUser;
    }

    public Task<byte[]> GeneratePayslipAsync(PayslipDto payslip)
    {
        // QuestPDF refuses to generate a document until a license type is set. Setting it here on
        // each call means callers need no separate startup step before rendering.
        QuestPDF.Settings.License = LicenseType.Community;

        var document = CreateDocument(payslip);
        // Rendering is synchronous. The result is wrapped in a completed task only to fit the
        // async interface.
        return Task.FromResult(document.GeneratePdf());
    }

    /// <summary>
    /// Works in two passes: it renders a plain PDF, then opens that PDF in PdfSharp's modify mode,
    /// applies security settings and saves it again. The returned bytes are the encrypted copy.
    /// </summary>
    public async Task<byte[]> GeneratePayslipWithPasswordAsync(PayslipDto payslip, string password)
    {
        // Generate unencrypted PDF first
        var unencryptedPdf = await GeneratePayslipAsync(payslip);

        // Add password protection using PdfSharp
        using var inputStream = new MemoryStream(unencryptedPdf);
        // Modify mode is needed because the security settings are changed and the document is
        // saved again; a read-only open would not allow the save.
        var pdfDoc = PdfReader.Open(inputStream, PdfDocumentOpenMode.Modify);

        pdfDoc.SecuritySettings.UserPassword = password; // Password required to open
        // A fresh GUID on each call makes the owner password unknown to anyone. This means the
        // permission flags below cannot be lifted with an owner password.
        pdfDoc.SecuritySettings.OwnerPassword = Guid.NewGuid().ToString(); // Random owner password
        // Printing stays allowed, but full-quality printing is turned off further down, so the
        // reader may print at reduced quality only.
        pdfDoc.SecuritySettings.PermitPrint = true;
        pdfDoc.SecuritySettings.PermitExtractContent = false;
        pdfDoc.SecuritySettings.PermitAnnotations = false;
        pdfDoc.SecuritySettings.PermitAssembleDocument = false;
        pdfDoc.SecuritySettings.PermitFormsFill = false;
        pdfDoc.SecuritySettings.PermitFullQualityPrint = false;
        pdfDoc.SecuritySettings.PermitModifyDocument = false;

        using var outputStream = new MemoryStream();
        // The false argument leaves the memory stream open, so ToArray can read the saved bytes on
        // the next line.
        pdfDoc.Save(outputStream, false);
        return outputStream.ToArray();
    }

    /// <summary>
    /// Writes one encrypted PDF per entry of the run into outputDirectory and returns that same
    /// directory path. It throws InvalidOperationException when the run does not exist. An I/O
    /// failure partway through leaves earlier files written and earlier entries already updated.
    /// </summary>
    public async Task<string> GenerateBatchPayslipsAsync(int payrollRunId, string outputDirectory, CancellationToken ct = default)
    {
        var payrollRun = await _payrollRepo.GetWithEntriesAsync(payrollRunId, ct)
            ?? throw new InvalidOperationException("Payroll run not found.");

        // With no CompanyId, GetValueOrDefault asks for id 0. If that lookup finds no company, the
        // DTO below falls back to empty name, UEN and address.
        var company = await _companyRepo.GetByIdAsync(_currentUser.CompanyId.GetValueOrDefault(), ct);

        // CreateDirectory does nothing if the directory already exists, so repeated batches can
        // reuse the same folder.
        Directory.CreateDirectory(outputDirectory);

        var year = payrollRun.PayrollPeriodYear;
        var month = payrollRun.PayrollPeriodMonth;

        foreach (var entry in payrollRun.Entries)
        {
            var employee = entry.Employee;

            // Calculate YTD for this employee
            var annualBal = await _leaveService.GetLeaveBalanceAsync(employee.Id, LeaveType.AnnualLeave, year, ct);
            // Each balance lookup may return null; the DTO below turns a missing balance into 0
            // days.
            var medicalBal = await _leaveService.GetLeaveBalanceAsync(employee.Id, LeaveType.SickLeave, year, ct);
            var hospBal = await _leaveService.GetLeaveBalanceAsync(employee.Id, LeaveType.Hospitalization, year, ct);

            // All four YTD queries receive month + 1 as their bound. For example, a run for month
            // 3 passes 4.
            var upToMonth = month + 1; // YTD up to this month inclusive
            var ytdGross = await _payrollRepo.GetYtdGrossPayAsync(employee.Id, year, upToMonth, ct);
            var ytdEmployeeCpf = await _payrollRepo.GetYtdEmployeeCpfAsync(employee.Id, year, upToMonth, ct);
            var ytdEmployerCpf = await _payrollRepo.GetYtdEmployerCpfAsync(employee.Id, year, upToMonth, ct);
            var ytdNetPay = await _payrollRepo.GetYtdNetPayAsync(employee.Id, year, upToMonth, ct);

            // Extract last 4 chars of bank account number
            string? acctMasked = null;
            // The length check keeps the range slice below from throwing on short numbers. An
            // account shorter than four characters leaves acctMasked null, and the footer then
            // prints the bank name followed by "(****)" with nothing after it.
            if (!string.IsNullOrEmpty(employee.AccountNumber) && employee.AccountNumber.Length >= 4)
            {
                var acctNum = employee.AccountNumber;
                acctMasked = acctNum[^4..];
            }

            // Lines are split by their LineType strings "Earning", "Deduction" and "EmployerCost";
            // a line with any other type appears in none of the three lists. The totals and net
            // pay are taken from the entry's stored figures, not summed from these lines. PayDate
            // is the last day of the payroll month, so month 4 gives day 30.
            var payslipDto = new PayslipDto
            {
                CompanyName = company?.Name ?? "",
                CompanyUen = company?.Uen ?? "",
                CompanyAddress = company?.Address ?? "",
                PayrollYear = year,
                PayrollMonth = month,
                PayDate = new DateTime(year, month, DateTime.DaysInMonth(year, month)),
                EmployeeCode = employee.EmployeeCode,
                EmployeeName = employee.FullName,
                NricMasked = NricValidator.Mask(employee.Nric ?? ""),
                Department = employee.Department?.Name ?? "",
                Designation = employee.Designation,
                DateJoined = employee.DateJoined,
                Earnings = entry.Lines.Where(l => l.LineType == "Earning")
                    .Select(l => new PayslipLineDto(l.ComponentName, l.Amount)).ToList(),
                Deductions = entry.Lines.Where(l => l.LineType == "Deduction")
                    .Select(l => new PayslipLineDto(l.ComponentName, l.Amount)).ToList(),
                EmployerContributions = entry.Lines.Where(l => l.LineType == "EmployerCost")
                    .Select(l => new PayslipLineDto(l.ComponentName, l.Amount)).ToList(),
                TotalEarnings = entry.GrossPay,
                TotalDeductions = entry.TotalDeductions,
                NetPay = entry.NetPay,
                BankName = employee.BankName,
                AccountNumberMasked = acctMasked,
                PaymentMode = employee.PaymentMode,
                YtdGrossEarnings = ytdGross,
                YtdEmployeeCpf = ytdEmployeeCpf,
                YtdEmployerCpf = ytdEmployerCpf,
                YtdNetPay = ytdNetPay,
                AnnualLeaveBalance = annualBal?.Balance ?? 0,
                MedicalLeaveBalance = medicalBal?.Balance ?? 0,
                HospitalizationLeaveBalance = hospBal?.Balance ?? 0
            };

            // Get password format from settings
            var passwordSetting = (await _companySettingRepo.GetAllAsync()).FirstOrDefault(s => s.Key == "Payslip:PasswordFormat");
            // When the setting is absent, or its value is null, the password uses the "nric4_dob"
            // format.
            var passwordFormat = passwordSetting?.Value ?? "nric4_dob";

            // Build password based on format
            var password = GeneratePayslipPassword(employee, passwordFormat);

            // Each employee gets a password built from their own details, so every file has a
            // different password.
            var pdfBytes = await GeneratePayslipWithPasswordAsync(payslipDto, password);

            // The :D2 format pads the month, so a run for month 3 ends in the year followed by
            // "03" and files sort by period.
            var filePath = Path.Combine(outputDirectory, $"Payslip_{employee.EmployeeCode}_{year}{month:D2}.pdf");
            await File.WriteAllBytesAsync(filePath, pdfBytes, ct);

            // These assignments only change the entry objects loaded with the run; this method
            // makes no save call of its own.
            entry.PayslipGenerated = true;
            entry.PayslipFilePath = filePath;
        }

        return outputDirectory;
    }

    /// <summary>
    /// Picks an identifier and a date-of-birth string, then combines them by format. NRIC is
    /// preferred, with IdDocumentNumber as the second choice. If the chosen identifier is shorter
    /// than four characters, or both are empty, the whole EmployeeCode is used instead of a
    /// last-four slice. An unrecognised format behaves like "nric4_dob".
    /// </summary>
    private static string GeneratePayslipPassword(Employee employee, string format)
    {
        // Get last 4 chars of NRIC/FIN
        var idNumber = !string.IsNullOrEmpty(employee.Nric) ? employee.Nric :
                      !string.IsNullOrEmpty(employee.IdDocumentNumber) ? employee.IdDocumentNumber : null;

        var last4 = string.IsNullOrEmpty(idNumber) || idNumber.Length < 4 ?
                   employee.EmployeeCode : // fallback to employee number
                   idNumber[^4..]; // last 4 chars

        // Format DOB as DDMMYYYY
        var dobStr = employee.DateOfBirth.ToString("ddMMyyyy");

        return format switch
        {
            "nric4_dob" => last4 + dobStr,
            "nric4" => last4,
            "dob" => dobStr,
            _ => last4 + dobStr // default fallback
        };
    }

    /// <summary>
    /// Builds a single page template: QuestPDF repeats the header and footer on every page and lets
    /// the content flow onto extra pages as needed. A4 with a 30-point margin and 9-point default
    /// text.
    /// </summary>
    private static Document CreateDocument(PayslipDto payslip)
    {
        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(30);
                page.DefaultTextStyle(x => x.FontSize(9));

                page.Header().Element(c => ComposeHeader(c, payslip));
                page.Content().Element(c => ComposeContent(c, payslip));
                page.Footer().Element(c => ComposeFooter(c, payslip));
            });
        });
    }

    /// <summary>
    /// The top row shows company details on the left, with UEN and address lines omitted when
    /// empty, and a fixed 150-point block on the right with title, period and pay date. Below a
    /// blue rule, two equal columns show the employee's identity and job details.
    /// </summary>
    private static void ComposeHeader(IContainer container, PayslipDto payslip)
    {
        container.Column(column =>
        {
            column.Item().Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text(payslip.CompanyName).Bold().FontSize(14);
                    if (!string.IsNullOrEmpty(payslip.CompanyUen))
                        c.Item().Text($"UEN: {payslip.CompanyUen}").FontSize(8);
                    if (!string.IsNullOrEmpty(payslip.CompanyAddress))
                        c.Item().Text(payslip.CompanyAddress).FontSize(8);
                });

                row.ConstantItem(150).AlignRight().Column(c =>
                {
                    c.Item().Text("PAYSLIP").Bold().FontSize(16).FontColor(Colors.Blue.Darken2);
                    // MonthName uses the invariant culture, so the month always prints in English
                    // whatever the server's culture.
                    c.Item().Text($"{MonthName(payslip.PayrollMonth)} {payslip.PayrollYear}").FontSize(10);
                    c.Item().Text($"Pay Date: {payslip.PayDate:dd MMM yyyy}").FontSize(8);
                });
            });

            column.Item().PaddingVertical(8).LineHorizontal(1).LineColor(Colors.Blue.Darken2);

            column.Item().Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text($"Employee: {payslip.EmployeeName}").Bold();
                    c.Item().Text($"Code: {payslip.EmployeeCode}");
                    c.Item().Text($"NRIC: {payslip.NricMasked}");
                });

                row.RelativeItem().Column(c =>
                {
                    c.Item().Text($"Department: {payslip.Department}");
                    c.Item().Text($"Designation: {payslip.Designation}");
                    c.Item().Text($"Date Joined: {payslip.DateJoined:dd MMM yyyy}");
                });
            });

            column.Item().PaddingVertical(5).LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten1);
        });
    }

    /// <summary>
    /// Lays out earnings and deductions side by side, then a net-pay band, payment details,
    /// optional employer contributions, and the YTD and leave tables.
    /// </summary>
    private static void ComposeContent(IContainer container, PayslipDto payslip)
    {
        container.PaddingVertical(5).Column(c =>
        {
            // Earnings
            c.Item().Row(row =>
            {
                row.RelativeItem().Column(c2 =>
                {
                    c2.Item().Text("EARNINGS").Bold().FontSize(10).FontColor(Colors.Blue.Darken2);
                    c2.Item().PaddingTop(3);
                    c2.Item().Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            // A 3:1 ratio gives the description three quarters of each half-width
                            // table and the amount the remaining quarter.
                            cols.RelativeColumn(3);
                            cols.RelativeColumn(1);
                        });

                        foreach (var earning in payslip.Earnings)
                        {
                            table.Cell().PaddingVertical(1).Text(earning.Description);
                            table.Cell().PaddingVertical(1).AlignRight().Text(earning.Amount.ToString("N2"));
                        }

                        table.Cell().PaddingTop(3).BorderTop(0.5f).BorderColor(Colors.Grey.Lighten1).Text("Total Earnings").Bold();
                        table.Cell().PaddingTop(3).BorderTop(0.5f).BorderColor(Colors.Grey.Lighten1).AlignRight().Text(payslip.TotalEarnings.ToString("N2")).Bold();
                    });
                });

                // A fixed 20-point empty item acts as the gap between the earnings and deductions
                // tables.
                row.ConstantItem(20);

                row.RelativeItem().Column(c2 =>
                {
                    c2.Item().Text("DEDUCTIONS").Bold().FontSize(10).FontColor(Colors.Red.Darken2);
                    c2.Item().PaddingTop(3);
                    c2.Item().Table(table =>
                    {
                        table.ColumnsDefinition(cols =>
                        {
                            cols.RelativeColumn(3);
                            cols.RelativeColumn(1);
                        });

                        foreach (var deduction in payslip.Deductions)
                        {
                            table.Cell().PaddingVertical(1).Text(deduction.Description);
                            table.Cell().PaddingVertical(1).AlignRight().Text(deduction.Amount.ToString("N2"));
                        }

                        table.Cell().PaddingTop(3).BorderTop(0.5f).BorderColor(Colors.Grey.Lighten1).Text("Total Deductions").Bold();
                        table.Cell().PaddingTop(3).BorderTop(0.5f).BorderColor(Colors.Grey.Lighten1).AlignRight().Text(payslip.TotalDeductions.ToString("N2")).Bold();
                    });
                });
            });

            c.Item().PaddingVertical(10).Background(Colors.Blue.Lighten5).Padding(10).Row(row =>
            {
                row.RelativeItem().Text("NET PAY").Bold().FontSize(12);
                // The currency label is fixed as SGD; the amount uses N2, giving two decimals and
                // group separators in the current culture.
                row.ConstantItem(120).AlignRight().Text($"SGD {payslip.NetPay:N2}").Bold().FontSize(12);
            });

            c.Item().PaddingTop(5).Row(row =>
            {
                row.RelativeItem().Text($"Payment Mode: {payslip.PaymentMode}").FontSize(8);
                if (!string.IsNullOrEmpty(payslip.BankName))
                    row.RelativeItem().Text($"Bank: {payslip.BankName} (****{payslip.AccountNumberMasked})").FontSize(8);
            });

            // Employer Contributions
            if (payslip.EmployerContributions.Count > 0)
            {
                c.Item().PaddingTop(10);
                c.Item().Text("EMPLOYER CONTRIBUTIONS").Bold().FontSize(10).FontColor(Colors.Green.Darken2);
                c.Item().PaddingTop(3);
                c.Item().Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.RelativeColumn(3);
                        cols.RelativeColumn(1);
                    });

                    foreach (var contrib in payslip.EmployerContributions)
                    {
                        table.Cell().PaddingVertical(1).Text(contrib.Description);
                        table.Cell().PaddingVertical(1).AlignRight().Text(contrib.Amount.ToString("N2"));
                    }
                });
            }

            // YTD Summary
            c.Item().PaddingTop(15).LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten1);
            c.Item().PaddingTop(5).Text("YEAR-TO-DATE SUMMARY").Bold().FontSize(10);
            // Table cells fill left to right and wrap after four, so the first four cells form the
            // header row and the next four the matching values.
            c.Item().PaddingTop(3).Table(table =>
            {
                table.ColumnsDefinition(cols =>
                {
                    cols.RelativeColumn();
                    cols.RelativeColumn();
                    cols.RelativeColumn();
                    cols.RelativeColumn();
                });

                table.Cell().Text("Gross Earnings").Bold().FontSize(8);
                table.Cell().Text("Employee CPF").Bold().FontSize(8);
                table.Cell().Text("Employer CPF").Bold().FontSize(8);
                table.Cell().Text("Net Pay").Bold().FontSize(8);
                table.Cell().Text(payslip.YtdGrossEarnings.ToString("N2"));
                table.Cell().Text(payslip.YtdEmployeeCpf.ToString("N2"));
                table.Cell().Text(payslip.YtdEmployerCpf.ToString("N2"));
                table.Cell().Text(payslip.YtdNetPay.ToString("N2"));
            });

            // Leave Balances
            c.Item().PaddingTop(10).Text("LEAVE BALANCES").Bold().FontSize(10);
            // The same fill order applies with three columns: labels first, then balances. N1
            // prints one decimal place so half days show.
            c.Item().PaddingTop(3).Table(table =>
            {
                table.ColumnsDefinition(cols =>
                {
                    cols.RelativeColumn();
                    cols.RelativeColumn();
                    cols.RelativeColumn();
                });

                table.Cell().Text("Annual Leave").Bold().FontSize(8);
                table.Cell().Text("Medical Leave").Bold().FontSize(8);
                table.Cell().Text("Hospitalization Leave").Bold().FontSize(8);
                table.Cell().Text($"{payslip.AnnualLeaveBalance:N1} days");
                table.Cell().Text($"{payslip.MedicalLeaveBalance:N1} days");
                table.Cell().Text($"{payslip.HospitalizationLeaveBalance:N1} days");
            });
        });
    }

    /// <summary>
    /// CurrentPageNumber and TotalPages are placeholders that QuestPDF fills in at render time,
    /// giving "Page n of m" on every page.
    /// </summary>
    private static void ComposeFooter(IContainer container, PayslipDto payslip)
    {
        container.Column(column =>
        {
            column.Item().LineHorizontal(0.5f).LineColor(Colors.Grey.Lighten1);
            column.Item().PaddingTop(3).Row(row =>
            {
                row.RelativeItem().Text("This is a computer-generated payslip. No signature is required.").FontSize(7).FontColor(Colors.Grey.Medium);
                row.ConstantItem(100).AlignRight().Text(text =>
                {
                    text.Span("Page ").FontSize(7);
                    text.CurrentPageNumber().FontSize(7);
                    text.Span(" of ").FontSize(7);
                    text.TotalPages().FontSize(7);
                });
            });
        });
    }

    /// <summary>
    /// GetMonthName takes a month number from 1, so 1 gives "January"; the value comes straight
    /// from PayrollMonth.
    /// </summary>
    private static string MonthName(int month) =>
        System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
}
