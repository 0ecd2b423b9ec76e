/*
 * Builds and reads employee spreadsheets with ClosedXML, and writes a CSV of bank payments from a
 * payroll run. The shared ColumnHeaders array fixes a 24-column layout used in three places: the
 * blank template, the importer that checks each row and turns it into an EmployeeImportDto, and
 * the exporter that writes active employees back in the same order. The exporter writes dates,
 * enums and yes/no flags in the text forms the importer checks for. The importer keeps no state
 * between calls, while the export and payment-file methods read through the two injected
 * repositories. Helpers at the bottom turn date-typed cells into dd/MM/yyyy text, so typed dates
 * and text dates pass the same checks.
 */
using System.Globalization;
using ClosedXML.Excel;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// Only the export and payment-file methods use the repositories; the template and parser work from
/// the workbook alone.
/// </summary>
public class ExcelImportExportService : IImportExportService
{
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IPayrollRepository _payrollRepository;

    /// <summary>
    /// Header i sits in column i+1. The template's sample row, the parser's column numbers 1–24 and
    /// the exporter's cells all assume this order, so inserting or moving a header shifts every
    /// hard-coded index. An asterisk marks the eight columns the parser rejects when blank.
    /// </summary>
    private static readonly string[] ColumnHeaders =
    [
        "Full Name*", "Preferred Name", "ID Type", "ID Number",
        "Email", "Phone Number",
        "Date of Birth*", "Gender*", "Nationality*", "PR Status", "Race*", "Marital Status",
        "Country of Residency", "Singapore-based", "CPF Applicable",
        "Pay Currency", "Designation*", "Employment Type", "Date Joined*",
        "Basic Salary*", "Bank Name", "Bank Code", "Branch Code", "Account Number"
    ];

    public ExcelImportExportService(
        IEmployeeRepository employeeRepository,
        IPayrollRepository payrollRepository)
    {
        _employeeRepository = employeeRepository;
        _payrollRepository = payrollRepository;
    }

    /// <summary>
    /// Returns .xlsx bytes for two sheets. The Employees sheet holds the styled headers and one
    /// sample row, and the Reference sheet lists the values the parser accepts.
    /// </summary>
    public byte[] GenerateEmployeeImportTemplate()
    {
        using var workbook = new XLWorkbook();

        // --- Sheet 1: Employees (with headers + sample row) ---
        var sheet = workbook.Worksheets.Add("Employees");

        // Style header row
        for (int i = 0; i < ColumnHeaders.Length; i++)
        {
            var cell = sheet.Cell(1, i + 1);
            cell.Value = ColumnHeaders[i];
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#4472C4");
            cell.Style.Font.FontColor = XLColor.White;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        }

        // Sample row
        int r = 2;
        // The dates in this row are written as text, not DateTime, so the sample shows the
        // dd/MM/yyyy form that the parser's exact-format check expects.
        sheet.Cell(r, 1).Value = "John Doe";           // Full Name
        sheet.Cell(r, 2).Value = "Johnny";              // Preferred Name
        sheet.Cell(r, 3).Value = "NRIC/FIN";            // ID Type
        sheet.Cell(r, 4).Value = "S1234567A";           // ID Number
        sheet.Cell(r, 5).Value = "john.doe@example.com"; // Email
        sheet.Cell(r, 6).Value = "+6591234567";         // Phone Number
        sheet.Cell(r, 7).Value = "15/03/1990";          // Date of Birth
        sheet.Cell(r, 8).Value = "Male";                // Gender
        sheet.Cell(r, 9).Value = "Citizen";             // Nationality
        // PR Status is left blank because the sample Nationality is Citizen and the column is
        // optional.
        sheet.Cell(r, 10).Value = "";                   // PR Status
        sheet.Cell(r, 11).Value = "Chinese";            // Race
        sheet.Cell(r, 12).Value = "Single";             // Marital Status
        sheet.Cell(r, 13).Value = "SG";                 // Country of Residency
        sheet.Cell(r, 14).Value = "Yes";                // Singapore-based
        sheet.Cell(r, 15).Value = "Yes";                // CPF Applicable
        sheet.Cell(r, 16).Value = "SGD";                // Pay Currency
        sheet.Cell(r, 17).Value = "Software Engineer";  // Designation
        sheet.Cell(r, 18).Value = "FullTime";           // Employment Type
        sheet.Cell(r, 19).Value = "01/01/2024";         // Date Joined
        // Basic Salary is a number cell; on import GetCellString reads it back as text and
        // decimal.TryParse converts it.
        sheet.Cell(r, 20).Value = 5000;                 // Basic Salary
        sheet.Cell(r, 21).Value = "DBS";                // Bank Name
        sheet.Cell(r, 22).Value = "7171";               // Bank Code
        sheet.Cell(r, 23).Value = "003";                // Branch Code
        sheet.Cell(r, 24).Value = "1234567890";         // Account Number

        sheet.Columns().AdjustToContents();

        // --- Sheet 2: Reference (valid enum values) ---
        var refSheet = workbook.Worksheets.Add("Reference");
        // Each AddReferenceSection call returns the row where the next section starts, so sections
        // stack down column A with one blank row between them.
        int row = 1;

        row = AddReferenceSection(refSheet, row, "ID Document Types",
            ["NRIC/FIN", "Passport", "National ID", "Other"]);

        row = AddReferenceSection(refSheet, row, "Gender",
            ["Male", "Female"]);

        row = AddReferenceSection(refSheet, row, "Nationality",
            ["Citizen", "PermanentResident", "Foreigner"]);

        row = AddReferenceSection(refSheet, row, "PR Status (only if Nationality = PermanentResident)",
            ["Year1", "Year2", "Year3Plus"]);

        row = AddReferenceSection(refSheet, row, "Race",
            ["Chinese", "Malay", "Indian", "Eurasian", "Others"]);

        row = AddReferenceSection(refSheet, row, "Marital Status",
            ["Single", "Married", "Divorced", "Widowed"]);

        row = AddReferenceSection(refSheet, row, "Employment Type",
            ["FullTime", "PartTime", "Contract", "Casual"]);

        row = AddReferenceSection(refSheet, row, "Pay Currency",
            ["SGD", "USD", "EUR", "GBP", "MYR", "IDR", "PHP", "INR", "CNY", "JPY", "AUD", "THB", "VND", "Other"]);

        row = AddReferenceSection(refSheet, row, "Date Format",
            ["dd/MM/yyyy  (e.g. 15/03/1990)"]);

        // The return value is dropped because no section follows.
        AddReferenceSection(refSheet, row, "Boolean Fields (Singapore-based, CPF Applicable)",
            ["Yes", "No"]);

        refSheet.Columns().AdjustToContents();

        // The workbook is saved before the using scopes dispose it; ToArray copies the whole
        // buffer whatever the stream position is.
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Writes a bold title in column A at startRow and each value in the rows directly below it.
    /// For example, startRow 1 with four values fills rows 1–5, leaves row 6 blank and returns 7.
    /// </summary>
    private static int AddReferenceSection(IXLWorksheet ws, int startRow, string title, string[] values)
    {
        var cell = ws.Cell(startRow, 1);
        cell.Value = title;
        cell.Style.Font.Bold = true;
        cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#D9E2F3");

        for (int i = 0; i < values.Length; i++)
        {
            ws.Cell(startRow + 1 + i, 1).Value = values[i];
        }

        return startRow + values.Length + 2; // blank row between sections
    }

    /// <summary>
    /// Checks every non-empty row below the header of the first worksheet and splits the outcome:
    /// rows with no problems become DTOs, and every problem becomes a message. The work is
    /// synchronous and the returned Task is already completed. Enum and date fields are checked but
    /// kept as their original strings, so a later step has to convert them.
    /// </summary>
    public Task<(List<EmployeeImportDto> Rows, List<string> Errors)> ParseEmployeeImportFile(Stream fileStream)
    {
        var validRows = new List<EmployeeImportDto>();
        var errors = new List<string>();

        using var workbook = new XLWorkbook(fileStream);
        var worksheet = workbook.Worksheet(1);

        // LastRowUsed is null for a blank sheet, which maps to 1, so a blank sheet and a
        // header-only sheet both report the no-data error.
        int lastRow = worksheet.LastRowUsed()?.RowNumber() ?? 1;

        if (lastRow <= 1)
        {
            errors.Add("The file contains no data rows.");
            return Task.FromResult((validRows, errors));
        }

        // Data starts at row 2 because row 1 is the header. rowNum is the worksheet row, so each
        // message points at the row a user sees in the spreadsheet.
        for (int rowNum = 2; rowNum <= lastRow; rowNum++)
        {
            var row = worksheet.Row(rowNum);
            // Blank rows between data rows are skipped without an error.
            if (row.IsEmpty()) continue;

            var rowErrors = new List<string>();

            var dto = new EmployeeImportDto { RowNumber = rowNum };
            dto.FullName = GetCellString(row, 1);
            if (string.IsNullOrWhiteSpace(dto.FullName))
                rowErrors.Add("Full Name is required");

            dto.PreferredName = GetCellStringOrNull(row, 2);

            // ID type, ID number, email and phone are stored as given, with no format check.
            dto.IdDocumentType = GetCellStringOrNull(row, 3);
            dto.IdDocumentNumber = GetCellStringOrNull(row, 4);

            dto.Email = GetCellStringOrNull(row, 5);
            dto.PhoneNumber = GetCellStringOrNull(row, 6);

            dto.DateOfBirth = GetCellStringOrNull(row, 7);
            // A date-typed cell has already been turned into dd/MM/yyyy text by GetCellString, and
            // TryParseDate also accepts such a cell directly; the parsed value is discarded.
            if (string.IsNullOrWhiteSpace(dto.DateOfBirth))
                rowErrors.Add("Date of Birth is required");
            else if (!TryParseDate(dto.DateOfBirth, row, 7, out _))
                rowErrors.Add($"Date of Birth '{dto.DateOfBirth}' is not in dd/MM/yyyy format");

            dto.Gender = GetCellStringOrNull(row, 8);
            // Enum names match regardless of case, so "male" passes the check.
            if (string.IsNullOrWhiteSpace(dto.Gender))
                rowErrors.Add("Gender is required");
            else if (!IsValidEnum<Gender>(dto.Gender))
                rowErrors.Add($"Gender '{dto.Gender}' is not valid (use Male or Female)");

            dto.Nationality = GetCellStringOrNull(row, 9);
            if (string.IsNullOrWhiteSpace(dto.Nationality))
                rowErrors.Add("Nationality is required");
            else if (!IsValidEnum<Nationality>(dto.Nationality))
                rowErrors.Add($"Nationality '{dto.Nationality}' is not valid (use Citizen, PermanentResident, or Foreigner)");

            // PR Status is optional: it is checked only when present, and never against the
            // Nationality column.
            dto.PrStatus = GetCellStringOrNull(row, 10);
            if (!string.IsNullOrWhiteSpace(dto.PrStatus) && !IsValidEnum<PrStatus>(dto.PrStatus))
                rowErrors.Add($"PR Status '{dto.PrStatus}' is not valid (use Year1, Year2, or Year3Plus)");

            dto.Race = GetCellStringOrNull(row, 11);
            if (string.IsNullOrWhiteSpace(dto.Race))
                rowErrors.Add("Race is required");
            else if (!IsValidEnum<Race>(dto.Race))
                rowErrors.Add($"Race '{dto.Race}' is not valid (use Chinese, Malay, Indian, Eurasian, or Others)");

            dto.MaritalStatus = GetCellStringOrNull(row, 12);
            if (!string.IsNullOrWhiteSpace(dto.MaritalStatus) && !IsValidEnum<MaritalStatus>(dto.MaritalStatus))
                rowErrors.Add($"Marital Status '{dto.MaritalStatus}' is not valid");

            dto.CountryOfResidency = GetCellStringOrNull(row, 13);
            // Blank Singapore-based and CPF cells default to true. Any text that is not a
            // recognised yes value becomes false, so a typo reads as No instead of raising an
            // error.
            dto.IsSingaporeBased = ParseYesNo(GetCellString(row, 14), true);
            dto.IsCpfApplicable = ParseYesNo(GetCellString(row, 15), true);

            dto.PayCurrency = GetCellStringOrNull(row, 16);
            if (!string.IsNullOrWhiteSpace(dto.PayCurrency) && !IsValidEnum<PayCurrency>(dto.PayCurrency))
                rowErrors.Add($"Pay Currency '{dto.PayCurrency}' is not valid");

            dto.Designation = GetCellStringOrNull(row, 17);
            if (string.IsNullOrWhiteSpace(dto.Designation))
                rowErrors.Add("Designation is required");

            dto.EmploymentType = GetCellStringOrNull(row, 18);
            if (!string.IsNullOrWhiteSpace(dto.EmploymentType) && !IsValidEnum<EmploymentType>(dto.EmploymentType))
                rowErrors.Add($"Employment Type '{dto.EmploymentType}' is not valid");

            dto.DateJoined = GetCellStringOrNull(row, 19);
            if (string.IsNullOrWhiteSpace(dto.DateJoined))
                rowErrors.Add("Date Joined is required");
            else if (!TryParseDate(dto.DateJoined, row, 19, out _))
                rowErrors.Add($"Date Joined '{dto.DateJoined}' is not in dd/MM/yyyy format");

            // GetCellString returns "" for a blank cell, which triggers the required error. With
            // NumberStyles.Any and the invariant culture, thousands separators are accepted:
            // "5,000.50" gives 5000.50.
            var salaryStr = GetCellString(row, 20);
            if (string.IsNullOrWhiteSpace(salaryStr))
                rowErrors.Add("Basic Salary is required");
            else if (decimal.TryParse(salaryStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var salary))
                dto.BasicSalary = salary;
            else
                rowErrors.Add($"Basic Salary '{salaryStr}' is not a valid number");

            // Bank details are optional and are not checked.
            dto.BankName = GetCellStringOrNull(row, 21);
            dto.BankCode = GetCellStringOrNull(row, 22);
            dto.BranchCode = GetCellStringOrNull(row, 23);
            dto.AccountNumber = GetCellStringOrNull(row, 24);

            // Each message is prefixed "Row N: " so errors from all rows can share one flat list.
            // Only a row without errors is returned for import.
            if (rowErrors.Count > 0)
            {
                foreach (var e in rowErrors)
                    errors.Add($"Row {rowNum}: {e}");
            }
            else
            {
                validRows.Add(dto);
            }
        }

        return Task.FromResult((validRows, errors));
    }

    /// <summary>
    /// Writes one row per active employee in the import layout and adds Employee Code in column 25.
    /// The parser reads only columns 1–24, so this extra column is ignored if the sheet is
    /// imported.
    /// </summary>
    public async Task<byte[]> ExportEmployeesToExcel()
    {
        var employees = await _employeeRepository.GetActiveEmployeesAsync();

        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("Employees");

        // Header with all fields
        for (int i = 0; i < ColumnHeaders.Length; i++)
        {
            var cell = sheet.Cell(1, i + 1);
            cell.Value = ColumnHeaders[i];
            cell.Style.Font.Bold = true;
            cell.Style.Fill.BackgroundColor = XLColor.FromHtml("#4472C4");
            cell.Style.Font.FontColor = XLColor.White;
            cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
        }

        // Add system reference columns (not needed for import but helpful for export)
        sheet.Cell(1, ColumnHeaders.Length + 1).Value = "Employee Code";
        sheet.Cell(1, ColumnHeaders.Length + 1).Style.Font.Bold = true;
        sheet.Cell(1, ColumnHeaders.Length + 1).Style.Fill.BackgroundColor = XLColor.FromHtml("#4472C4");
        sheet.Cell(1, ColumnHeaders.Length + 1).Style.Font.FontColor = XLColor.White;

        int row = 2;
        foreach (var emp in employees)
        {
            sheet.Cell(row, 1).Value = emp.FullName;
            sheet.Cell(row, 2).Value = emp.PreferredName ?? "";
            // Writes the same labels as the template's ID Document Types list, not the enum names.
            sheet.Cell(row, 3).Value = FormatIdDocumentType(emp.IdDocumentType);
            sheet.Cell(row, 4).Value = emp.IdDocumentNumber ?? "";
            sheet.Cell(row, 5).Value = emp.Email ?? "";
            sheet.Cell(row, 6).Value = emp.PhoneNumber ?? "";
            // Dates are written as dd/MM/yyyy text with the invariant culture, matching the import
            // format.
            sheet.Cell(row, 7).Value = emp.DateOfBirth.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            sheet.Cell(row, 8).Value = emp.Gender.ToString();
            sheet.Cell(row, 9).Value = emp.Nationality.ToString();
            sheet.Cell(row, 10).Value = emp.PrStatus?.ToString() ?? "";
            sheet.Cell(row, 11).Value = emp.Race.ToString();
            sheet.Cell(row, 12).Value = emp.MaritalStatus.ToString();
            sheet.Cell(row, 13).Value = emp.CountryOfResidency;
            sheet.Cell(row, 14).Value = emp.IsSingaporeBased ? "Yes" : "No";
            sheet.Cell(row, 15).Value = emp.IsCpfApplicable ? "Yes" : "No";
            sheet.Cell(row, 16).Value = emp.PayCurrency.ToString();
            sheet.Cell(row, 17).Value = emp.Designation;
            sheet.Cell(row, 18).Value = emp.EmploymentType.ToString();
            sheet.Cell(row, 19).Value = emp.DateJoined.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            // Picks the basic salary in force today: a component whose range covers today, with an
            // open end allowed. If several overlap, the latest start wins. For example, with one
            // component started last year and another this month, both open-ended, this month's
            // amount is written. If none match, 0 is written.
            var activeSal = emp.SalaryComponents
                .Where(sc => sc.ComponentType == PayComponentType.BasicSalary
                    && sc.EffectiveFrom <= DateTime.Today
                    && (sc.EffectiveTo == null || sc.EffectiveTo >= DateTime.Today))
                .OrderByDescending(sc => sc.EffectiveFrom)
                .FirstOrDefault();
            sheet.Cell(row, 20).Value = activeSal?.Amount ?? 0m;
            sheet.Cell(row, 21).Value = emp.BankName ?? "";
            sheet.Cell(row, 22).Value = emp.BankCode ?? "";
            sheet.Cell(row, 23).Value = emp.BranchCode ?? "";
            sheet.Cell(row, 24).Value = emp.AccountNumber ?? "";
            sheet.Cell(row, ColumnHeaders.Length + 1).Value = emp.EmployeeCode;
            row++;
        }

        sheet.Columns().AdjustToContents();

        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Builds a UTF-8 CSV of net-pay transfers for one payroll run and throws
    /// InvalidOperationException when the run is not found.
    /// </summary>
    public async Task<byte[]> GenerateWisePaymentFile(int payrollRunId)
    {
        var run = await _payrollRepository.GetWithEntriesAsync(payrollRunId)
            ?? throw new InvalidOperationException($"Payroll run {payrollRunId} not found.");

        var sb = new System.Text.StringBuilder();
        // The column order in this header must match the order of the values joined below.
        sb.AppendLine("name,recipientEmail,paymentReference,receiverType,amountCurrency,amount,sourceCurrency,targetCurrency,IBAN,accountNumber,bankCode,branchCode");

        // The month is zero-padded to two digits, so month 3 gives the year followed by 03.
        var period = $"{run.PayrollPeriodYear}{run.PayrollPeriodMonth:D2}";

        foreach (var entry in run.Entries)
        {
            var emp = entry.Employee;
            // Entries with zero or negative net pay get no payment line.
            if (entry.NetPay <= 0) continue;

            var reference = $"PAYROLL-{period}-{emp.EmployeeCode}";

            // The amount currency and the target currency both use the employee's pay currency,
            // while the source currency is fixed to SGD. The IBAN column is always blank, and
            // account, bank and branch codes are sent instead. The amount is written with two
            // decimals and a dot, so 1234.5 becomes 1234.50.
            sb.AppendLine(string.Join(",",
                EscapeCsv(emp.FullName),
                EscapeCsv(emp.Email ?? ""),
                EscapeCsv(reference),
                "PERSON",
                EscapeCsv(emp.PayCurrency.ToString()),
                entry.NetPay.ToString("F2", CultureInfo.InvariantCulture),
                "SGD",
                EscapeCsv(emp.PayCurrency.ToString()),
                "",
                EscapeCsv(emp.AccountNumber ?? ""),
                EscapeCsv(emp.BankCode ?? ""),
                EscapeCsv(emp.BranchCode ?? "")));
        }

        // Encoding.UTF8.GetBytes returns the bytes without a byte order mark.
        return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
    }

    // --- Helpers ---

    private static string GetCellString(IXLRow row, int colNum)
    {
        // Returns "" for an empty cell so callers can test for blanks one way. Date-typed cells
        // come back as dd/MM/yyyy text, and all other values as trimmed text.
        var cell = row.Cell(colNum);
        if (cell.IsEmpty()) return "";
        if (cell.DataType == XLDataType.DateTime)
            return cell.GetDateTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        return cell.GetString().Trim();
    }

    private static string? GetCellStringOrNull(IXLRow row, int colNum)
    {
        // Turns blank or whitespace-only text into null, so optional DTO fields hold either a
        // value or null, never "".
        var val = GetCellString(row, colNum);
        return string.IsNullOrWhiteSpace(val) ? null : val;
    }

    /// <summary>
    /// A blank value returns defaultValue. "Yes", "Y" and "True" in any case, and "1", return true;
    /// everything else, including "No", "N" and "0", returns false.
    /// </summary>
    private static bool ParseYesNo(string value, bool defaultValue)
    {
        if (string.IsNullOrWhiteSpace(value)) return defaultValue;
        return value.Trim().Equals("Yes", StringComparison.OrdinalIgnoreCase)
            || value.Trim().Equals("Y", StringComparison.OrdinalIgnoreCase)
            || value.Trim().Equals("True", StringComparison.OrdinalIgnoreCase)
            || value.Trim().Equals("1", StringComparison.Ordinal);
    }

    /// <summary>
    /// The name match ignores case, and a blank value counts as invalid without relying on the
    /// caller's own check.
    /// </summary>
    private static bool IsValidEnum<TEnum>(string value) where TEnum : struct, Enum
        => !string.IsNullOrWhiteSpace(value) && Enum.TryParse<TEnum>(value, ignoreCase: true, out _);

    /// <summary>
    /// Reads the cell's data type again instead of trusting the text. A real date cell succeeds
    /// without parsing; otherwise the text must match dd/MM/yyyy exactly, so "1990-03-15" fails.
    /// </summary>
    private static bool TryParseDate(string value, IXLRow row, int colNum, out DateTime result)
    {
        result = default;
        if (string.IsNullOrWhiteSpace(value)) return false;

        var cell = row.Cell(colNum);
        if (cell.DataType == XLDataType.DateTime)
        {
            result = cell.GetDateTime();
            return true;
        }

        return DateTime.TryParseExact(value.Trim(), "dd/MM/yyyy",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
    }

    /// <summary>
    /// Maps each enum value to the label shown in the template's reference list; any other value
    /// falls back to ToString.
    /// </summary>
    private static string FormatIdDocumentType(IdDocumentType type) => type switch
    {
        IdDocumentType.NricFin => "NRIC/FIN",
        IdDocumentType.Passport => "Passport",
        IdDocumentType.NationalId => "National ID",
        IdDocumentType.Other => "Other",
        _ => type.ToString()
    };

    /// <summary>
    /// Quotes a value that contains a comma, a quote or a line break, and doubles any quotes inside
    /// it: a,"b" becomes "a,""b""". Other values pass unchanged, and null or empty gives "".
    /// </summary>
    private static string EscapeCsv(string value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        if (value.Contains(',') || value.Contains('"') || value.Contains('\n') || value.Contains('\r'))
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        return value;
    }
}
