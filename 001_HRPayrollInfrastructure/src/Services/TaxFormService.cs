using System.Globalization;
using System.Text.Json;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// Builds year-end tax forms per employee and the annual and monthly submission files for the
/// current company. Each public method turns any exception into a failed Result instead of
/// throwing.
/// </summary>
public class TaxFormService : ITaxFormService
{
    private readonly IPayrollRepository _payrollRepo;
    private readonly IRepository<Company> _companyRepo;
    private readonly ICurrentUserService _currentUser;
    private readonly IEmployeeRepository _employeeRepo;
    private readonly IRepository<TaxForm> _taxFormRepo;
    private readonly IRepository<CompanySetting> _companySettingRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly Microsoft.Extensions.Logging.ILogger<TaxFormService> _logger;

    public TaxFormService(
        IPayrollRepository payrollRepo,
        IRepository<Company> companyRepo,
        ICurrentUserService currentUser,
        IEmployeeRepository employeeRepo,
        IRepository<TaxForm> taxFormRepo,
        IRepository<CompanySetting> companySettingRepo,
        IUnitOfWork unitOfWork,
        Microsoft.Extensions.Logging.ILogger<TaxFormService> logger)
    {
        _payrollRepo = payrollRepo;
        _companyRepo = companyRepo;
        _currentUser = currentUser;
        _employeeRepo = employeeRepo;
        _taxFormRepo = taxFormRepo;
        _companySettingRepo = companySettingRepo;
        _unitOfWork = unitOfWork;
        _logger = logger;
    }

    /// <summary>
    /// Builds an IR8A draft from the employee's Finalized or Paid payroll entries for the tax year.
    /// Running it again for the same employee and year overwrites the stored form.
    /// </summary>
    public async Task<Result> GenerateIR8AAsync(int employeeId, int taxYear, CancellationToken ct = default)
    {
        try
        {
            var employee = await _employeeRepo.GetByIdAsync(employeeId, ct);
            if (employee is null)
            {
                return Result.Failure($"Employee with ID {employeeId} not found.");
            }

            // Get all finalized/paid payroll entries for this employee in the tax year
            var entries = (await _payrollRepo.GetEntriesByEmployeeAsync(employeeId, taxYear, ct))
                .Where(e => e.PayrollRun.Status == PayrollStatus.Finalized || e.PayrollRun.Status == PayrollStatus.Paid)
                .ToList();

            // Salary here includes overtime and commission, so the commission field in
            // incomeDetails stays 0 and the commission is not counted twice.
            var totalSalary = entries.Sum(e => e.BasicSalary + e.OvertimeAmount + e.CommissionAmount);
            var totalBonus = entries.Sum(e => e.BonusAmount);
            var totalAllowances = entries.Sum(e => e.TotalFixedAllowances + e.TotalVariableAllowances);
            var totalCpfEmployee = entries.Sum(e => e.EmployeeCpf);
            var totalCpfEmployer = entries.Sum(e => e.EmployerCpf);

            // Allowances stay out of grossTotal and are reported under benefitsInKind. They come
            // back in only through netRemuneration.
            var grossTotal = totalSalary + totalBonus;
            var totalOtherIncome = totalAllowances;
            var totalEmployerContributions = totalCpfEmployer;
            // Example: salary 5000, bonus 1000, allowances 500 and employee CPF 1100 give 5000 +
            // 1000 + 500 - 1100 = 5400. Employer CPF is never subtracted.
            var netRemuneration = grossTotal + totalOtherIncome - totalCpfEmployee;

            // Someone who joined in an earlier year is reported from 1 Jan of the tax year.
            // Otherwise the join date is used as it is.
            var startDate = employee.DateJoined.Year < taxYear
                ? new DateTime(taxYear, 1, 1)
                : employee.DateJoined;

            // A resignation counts only when it falls inside the tax year. Any other resignation,
            // or none, gives 31 Dec.
            var endDate = employee.DateResigned.HasValue && employee.DateResigned.Value.Year == taxYear
                ? employee.DateResigned.Value
                : new DateTime(taxYear, 12, 31);

            var formData = JsonSerializer.Serialize(new
            {
                employeeName = employee.FullName,
                idNumber = GetIdNumber(employee),
                idType = GetIdType(employee),
                dateOfBirth = employee.DateOfBirth.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                nationality = employee.Nationality.ToString(),
                gender = employee.Gender == Gender.Male ? "M" : "F",
                employmentPeriod = new
                {
                    from = startDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    to = endDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                },
                taxYear,
                incomeDetails = new
                {
                    salaries = totalSalary,
                    bonus = totalBonus,
                    directorsFees = 0m,
                    grossCommission = 0m,
                    tantiemes = 0m,
                    totalGrossIncome = grossTotal
                },
                benefitsInKind = new
                {
                    value_of_accommodation = 0m,
                    valueOfMotorVehicle = 0m,
                    allowances = totalAllowances,
                    totalBenefits = totalOtherIncome
                },
                reliefs = new
                {
                    srs = 0m,
                    qualifying_donations = 0m
                },
                additionalInfo = new
                {
                    cpf_by_employer = totalCpfEmployer,
                    otherContributions = 0m,
                    totalEmployerContributions
                },
                totalDeductions = totalCpfEmployee,
                netRemuneration
            }, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true });

            // This saves only after serialisation has succeeded, so a failure while building the
            // form leaves any existing draft as it was.
            await SaveTaxFormAsync(employeeId, TaxFormType.IR8A, taxYear, formData, ct);

            _logger.LogInformation(
                "Generated IR8A for employee {EmployeeId} ({EmployeeName}) for tax year {TaxYear}",
                employeeId, employee.FullName, taxYear);

            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating IR8A for employee {EmployeeId}, tax year {TaxYear}",
                employeeId, taxYear);
            // The exception message goes back to the caller. The full exception is only in the
            // log.
            return Result.Failure($"Error generating IR8A: {ex.Message}");
        }
    }

    /// <summary>
    /// Writes an IR8S draft whose CPF amounts are all zero. Payroll entries are not read, so the
    /// form depends only on the employee record and the year.
    /// </summary>
    public async Task<Result> GenerateIR8SAsync(int employeeId, int taxYear, CancellationToken ct = default)
    {
        try
        {
            var employee = await _employeeRepo.GetByIdAsync(employeeId, ct);
            if (employee is null)
            {
                return Result.Failure($"Employee with ID {employeeId} not found.");
            }

            // IR8S is for excess CPF/interest relief from voluntary contributions.
            var formData = JsonSerializer.Serialize(new
            {
                employeeName = employee.FullName,
                idNumber = GetIdNumber(employee),
                idType = GetIdType(employee),
                taxYear,
                mandatory = 0m,
                voluntary = 0m,
                excessRelief = 0m,
                note = "No excess or voluntary CPF contributions recorded."
            }, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true });

            await SaveTaxFormAsync(employeeId, TaxFormType.IR8S, taxYear, formData, ct);

            _logger.LogInformation(
                "Generated IR8S for employee {EmployeeId} ({EmployeeName}) for tax year {TaxYear}",
                employeeId, employee.FullName, taxYear);

            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating IR8S for employee {EmployeeId}, tax year {TaxYear}",
                employeeId, taxYear);
            return Result.Failure($"Error generating IR8S: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds an IR21 draft for an employee who has a resignation date. The tax year comes from
    /// that date, not from the caller.
    /// </summary>
    public async Task<Result> GenerateIR21Async(int employeeId, CancellationToken ct = default)
    {
        try
        {
            var employee = await _employeeRepo.GetByIdAsync(employeeId, ct);
            if (employee is null)
            {
                return Result.Failure($"Employee with ID {employeeId} not found.");
            }

            // With no resignation date there is no cessation date or tax year, so the method
            // returns before touching payroll.
            if (!employee.DateResigned.HasValue)
            {
                return Result.Failure($"Employee {employee.FullName} does not have a resignation date set. IR21 is only applicable for employees who have ceased employment.");
            }

            var resignationDate = employee.DateResigned.Value;
            // A resignation in a later year moves the form to that year, and only that year's
            // entries are totalled.
            var taxYear = resignationDate.Year;

            // Get all finalized/paid payroll entries for this employee in the tax year
            var entries = (await _payrollRepo.GetEntriesByEmployeeAsync(employeeId, taxYear, ct))
                .Where(e => e.PayrollRun.Status == PayrollStatus.Finalized || e.PayrollRun.Status == PayrollStatus.Paid)
                .ToList();

            var totalSalary = entries.Sum(e => e.BasicSalary + e.OvertimeAmount + e.CommissionAmount);
            var totalBonus = entries.Sum(e => e.BonusAmount);
            var totalAllowances = entries.Sum(e => e.TotalFixedAllowances + e.TotalVariableAllowances);
            var totalCpfEmployee = entries.Sum(e => e.EmployeeCpf);
            var totalCpfEmployer = entries.Sum(e => e.EmployerCpf);

            var grossTotal = totalSalary + totalBonus;
            var totalOtherIncome = totalAllowances;
            var totalEmployerContributions = totalCpfEmployer;
            // Uses the same sums and the same net formula as IR8A, so both forms agree for the
            // same year.
            var netRemuneration = grossTotal + totalOtherIncome - totalCpfEmployee;

            // The period ends on the resignation date, and there is no 31 Dec fallback as in IR8A.
            var startDate = employee.DateJoined.Year < taxYear
                ? new DateTime(taxYear, 1, 1)
                : employee.DateJoined;

            var formData = JsonSerializer.Serialize(new
            {
                employeeName = employee.FullName,
                idNumber = GetIdNumber(employee),
                idType = GetIdType(employee),
                dateOfBirth = employee.DateOfBirth.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                nationality = employee.Nationality.ToString(),
                gender = employee.Gender == Gender.Male ? "M" : "F",
                cessationDate = resignationDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                employmentPeriod = new
                {
                    from = startDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    to = resignationDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
                },
                taxYear,
                incomeDetails = new
                {
                    salaries = totalSalary,
                    bonus = totalBonus,
                    directorsFees = 0m,
                    grossCommission = 0m,
                    tantiemes = 0m,
                    totalGrossIncome = grossTotal
                },
                benefitsInKind = new
                {
                    value_of_accommodation = 0m,
                    valueOfMotorVehicle = 0m,
                    allowances = totalAllowances,
                    totalBenefits = totalOtherIncome
                },
                reliefs = new
                {
                    srs = 0m,
                    qualifying_donations = 0m
                },
                additionalInfo = new
                {
                    cpf_by_employer = totalCpfEmployer,
                    otherContributions = 0m,
                    totalEmployerContributions
                },
                totalDeductions = totalCpfEmployee,
                netRemuneration
            }, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, WriteIndented = true });

            await SaveTaxFormAsync(employeeId, TaxFormType.IR21, taxYear, formData, ct);

            _logger.LogInformation(
                "Generated IR21 for employee {EmployeeId} ({EmployeeName}), cessation date {CessationDate}",
                employeeId, employee.FullName, resignationDate.ToString("dd/MM/yyyy"));

            return Result.Success();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating IR21 for employee {EmployeeId}", employeeId);
            return Result.Failure($"Error generating IR21: {ex.Message}");
        }
    }

    /// <summary>
    /// Builds the pipe-delimited AIS file for the current company. It has a type 0 header, one type
    /// 1 record for each employee with qualifying entries, and a type 9 footer.
    /// </summary>
    public async Task<Result<byte[]>> GenerateAisSubmissionFileAsync(int taxYear, CancellationToken ct = default)
    {
        try
        {
            var companyId = _currentUser.CompanyId;
            // The company comes from the logged-in user, so the file only covers the selected
            // company's employees.
            if (companyId is null)
            {
                return Result.Failure<byte[]>("No company context. Please log in and select a company.");
            }

            var company = await _companyRepo.GetByIdAsync(companyId.Value, ct);
            if (company is null)
            {
                return Result.Failure<byte[]>("Company not found.");
            }

            var companyUen = company.Uen ?? string.Empty;
            var companyName = company.Name;

            // The UEN appears twice in the header, as submitting entity and as employer, so an
            // empty one would make the header unusable.
            if (string.IsNullOrWhiteSpace(companyUen))
            {
                return Result.Failure<byte[]>("Company UEN is not configured. Please set the employer UEN in Settings → Company Info.");
            }

            // Get all employees in the company, so those who left during the year are reported too
            var employees = await _employeeRepo.GetAllAsync(ct);

            // This check runs before any payroll is read. A non-empty list can still end up with
            // zero records, and line 383 handles that.
            if (employees.Count == 0)
            {
                return Result.Failure<byte[]>("No active employees found.");
            }

            var sb = new System.Text.StringBuilder();

            // File Header Record (Type 0)
            sb.AppendLine(string.Join("|",
                "0",                              // Record Type
                companyUen,                       // Submitting Entity UEN
                companyName,                      // Submitting Entity Name
                taxYear.ToString(),               // Year of Payment
                "O",                              // Return Type: O=Original
                companyUen                        // Employer UEN
            ));

            int recordCount = 0;
            long totalIncomeCents = 0;

            foreach (var employee in employees)
            {
                var entries = (await _payrollRepo.GetEntriesByEmployeeAsync(employee.Id, taxYear, ct))
                    .Where(e => e.PayrollRun.Status == PayrollStatus.Finalized || e.PayrollRun.Status == PayrollStatus.Paid)
                    .ToList();

                // Employees with no Finalized or Paid entries in the year get no record and do not
                // count toward the footer.
                if (entries.Count == 0)
                {
                    continue;
                }

                var totalSalary = entries.Sum(e => e.BasicSalary + e.OvertimeAmount + e.CommissionAmount);
                var totalBonus = entries.Sum(e => e.BonusAmount);
                var totalAllowances = entries.Sum(e => e.TotalFixedAllowances + e.TotalVariableAllowances);
                var totalCpfEmployee = entries.Sum(e => e.EmployeeCpf);
                var totalCpfEmployer = entries.Sum(e => e.EmployerCpf);
                // Employment income is salary + bonus + allowances. Employee CPF has its own field
                // and is not taken off.
                var totalIncome = totalSalary + totalBonus + totalAllowances;

                var startDate = employee.DateJoined.Year < taxYear
                    ? new DateTime(taxYear, 1, 1)
                    : employee.DateJoined;

                var endDate = employee.DateResigned.HasValue && employee.DateResigned.Value.Year == taxYear
                    ? employee.DateResigned.Value
                    : new DateTime(taxYear, 12, 31);

                // Employee Appendix Record (Type 1)
                var idTypeCode = GetAisIdTypeCode(employee);
                // The ID number comes from GetIdNumber, while the type code comes only from
                // IdDocumentType. The two are chosen independently.
                var idNumber = GetIdNumber(employee);
                var genderCode = employee.Gender == Gender.Male ? "M" : "F";

                // Money fields are whole cents with no decimal point. Example: 1234.56 is written
                // as 123456.
                sb.AppendLine(string.Join("|",
                    "1",                                    // Record Type
                    idTypeCode,                              // ID Type (3=NRIC, 5=Others, 6=FIN)
                    idNumber,                                // ID Number
                    employee.FullName,                       // Employee Name
                    employee.DateOfBirth.ToString("ddMMyyyy", CultureInfo.InvariantCulture), // Date of Birth
                    genderCode,                              // Gender
                    employee.Nationality.ToString(),          // Nationality
                    startDate.ToString("ddMMyyyy", CultureInfo.InvariantCulture),          // Start Date
                    endDate.ToString("ddMMyyyy", CultureInfo.InvariantCulture),            // Cease Date (or 31 Dec)
                    ToCents(totalSalary),                     // Salary, Leave Pay, Fees
                    ToCents(totalBonus),                      // Bonus, Gratuities
                    ToCents(0),                               // Commission/Entertainment
                    ToCents(0),                               // Allowance
                    ToCents(0),                               // Perquisite/Benefits
                    ToCents(0),                               // Share Option Gains
                    ToCents(totalAllowances),                  // Allowances and Gratuities
                    ToCents(0),                               // Pension Paid in Singapore
                    ToCents(totalCpfEmployer),                 // CPF contributions by Employer
                    ToCents(0),                               // Other Income
                    ToCents(totalCpfEmployee),                 // CPF deduction by Employee
                    ToCents(totalIncome)                       // Total income
                ));

                recordCount++;
                // The footer total adds the cents values already rounded for each record, so it
                // always matches the sum of the Total income column.
                totalIncomeCents += ToCents(totalIncome);
            }

            // No employee had qualifying entries, so no file is built with a header and a footer
            // only.
            if (recordCount == 0)
            {
                return Result.Failure<byte[]>("No employees with finalized payroll entries found for the specified tax year.");
            }

            // Footer Record (Type 9)
            sb.AppendLine(string.Join("|",
                "9",                     // Record Type
                recordCount,             // Total Employee Records
                totalIncomeCents          // Total Income Amount
            ));

            // UTF-8 is used here, unlike the ASCII used for the CPF file, so non-ASCII names are
            // kept as they are.
            var fileBytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

            _logger.LogInformation(
                "Generated AIS submission file for tax year {TaxYear} with {Count} employee records",
                taxYear, recordCount);

            return Result.Success(fileBytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating AIS submission file for tax year {TaxYear}", taxYear);
            return Result.Failure<byte[]>($"Error generating AIS submission file: {ex.Message}");
        }
    }

    // ─────────────────────────────────────────────────────────────
    //  CPF EzPay FTP File Generation (IntFile001A)
    // ─────────────────────────────────────────────────────────────

    public async Task<Result<byte[]>> GenerateCpfSubmissionFileAsync(int payrollRunId, CancellationToken ct = default)
    {
        try
        {
            // ── Validations ──
            var payrollRun = await _payrollRepo.GetWithEntriesAsync(payrollRunId, ct);
            // The run is loaded together with its entries, and every later step reads only
            // payrollRun.Entries.
            if (payrollRun is null)
                return Result.Failure<byte[]>($"Payroll run with ID {payrollRunId} not found.");

            // Accept either Finalized or Paid state.
            if (payrollRun.Status != PayrollStatus.Finalized && payrollRun.Status != PayrollStatus.Paid)
            {
                // Draft or other runs are refused so that the file only reflects final figures.
                return Result.Failure<byte[]>($"Payroll run must be Finalized or Paid to generate CPF submission. Current status: {payrollRun.Status}.");
            }

            var companyId = _currentUser.CompanyId;
            if (companyId is null)
                return Result.Failure<byte[]>("No company context. Please log in and select a company.");

            var company = await _companyRepo.GetByIdAsync(companyId.Value, ct);
            if (company is null)
                return Result.Failure<byte[]>("Company not found.");

            // ── CSN — stored in CompanySetting as a single 15-char string ──
            // Format: UEN (10) + Payment Type (3) + Serial Number (2) = 15 chars.
            var allSettings = await _companySettingRepo.GetAllAsync();
            // The whole CSN is one setting under this exact key. Spacing and case are handled
            // later by ParseCsn.
            var csnRaw = allSettings.FirstOrDefault(s => s.Key == "Cpf:SubmissionNumber")?.Value;

            if (string.IsNullOrWhiteSpace(csnRaw))
            {
                return Result.Failure<byte[]>(
                    "CPF Submission Number is not configured. Please set it in Settings → Company Info.");
            }

            var csn = ParseCsn(csnRaw);
            if (csn is null)
            {
                // Try to be more informative: count actual chars in the raw string
                var cleanedForError = new string(csnRaw.Where(char.IsLetterOrDigit).ToArray());
                return Result.Failure<byte[]>(
                    $"Invalid CPF Submission Number format: '{csnRaw}' ({cleanedForError.Length} chars after trimming). " +
                    "Expected exactly 15 characters: UEN (10) + Payment Type (3, e.g. PTE) + Serial Number (2, e.g. 01).");
            }

            // Logs the normalised parts, which may differ from the raw setting in case and
            // separators.
            _logger.LogInformation("CPF file CSN: {Uen}{PaymentType}{SerialNo}", csn.Uen, csn.PaymentType, csn.SerialNo);

            // ── Payroll entries ──
            var cpfEntries = payrollRun.Entries
                .Where(e => e.Employee.IsCpfApplicable && (e.EmployeeCpf > 0 || e.EmployerCpf > 0))
                .OrderBy(e => e.Employee.FullName)
                .ToList();

            // SDL entries are not filtered on IsCpfApplicable, so an employee can have an SDL line
            // without a CPF line.
            var sdlEntries = payrollRun.Entries
                .Where(e => e.Sdl > 0)
                .OrderBy(e => e.Employee.FullName)
                .ToList();

            // A file needs at least one detail. A run with only SDL still produces a file.
            if (cpfEntries.Count == 0 && sdlEntries.Count == 0)
            {
                return Result.Failure<byte[]>("No CPF or SDL entries found in this payroll run.");
            }

            // Build Wage Creation Month = YYYYMM (e.g., 202606)
            var wageMonth = $"{payrollRun.PayrollPeriodYear}{payrollRun.PayrollPeriodMonth:D2}";

            // Current date/time for file header
            var now = DateTime.Now;

            // Lines list — EzPay uses CRLF between records, no trailing delimiter
            var lines = new List<string>();

            // ── File Header Record (Mode F, Type blank) ────────────────
            // Layout (150 chars total):
            //   [0]       Record Mode = F
            //   [1]       Record Type = ' '
            //   [2-11]    Company UEN (10)
            //   [12-14]   Payment Type (3)
            //   [15-16]   Serial No (2)
            //   [17]      Filler (1)
            //   [18-19]   File suffix (2) = "01"
            //   [20-27]   File creation date = YYYYMMDD (8)
            //   [28-33]   File creation time = HHmmss (6)
            //   [34-46]   Sender Userid = "FTP.DTL" (13)
            //   [47-149]  Filler spaces (103)
            lines.Add(BuildRecord150('F', ' ', // Mode F, blank record type
                PadRight(csn.Uen, 10),
                PadRight(csn.PaymentType, 3),
                PadRight(csn.SerialNo, 2),
                " ",                                    // filler
                "01",                                   // file suffix
                now.ToString("yyyyMMdd"),               // file creation date
                now.ToString("HHmmss"),                 // file creation time
                PadRight("FTP.DTL", 13)                 // Sender Userid
            ));

            // ── Payment Summary Records (Mode F, Type 0) ───────────────
            // Each summary type has its own form row.
            // Summary Type (2): 01=Normal CPF, 02=MBMF, 03=SINDA, 04=CDAC, 05=ECF, 11=SDL
            // Total Amount: 12 chars (amount * 100, zero-padded). Total No Of Contribution: 7 chars.

            var totalCpfAmount = cpfEntries.Sum(e => e.EmployeeCpf + e.EmployerCpf);
            // SDL is summed only over entries with Sdl > 0, and the same list drives the SDL
            // detail records.
            var totalSdlAmount = sdlEntries.Sum(e => e.Sdl);

            // Self-Help Group totals
            var shgTotals = cpfEntries
                .Where(e => e.SelfHelpGroupContribution > 0 && !string.IsNullOrEmpty(e.SelfHelpGroupType))
                .GroupBy(e => e.SelfHelpGroupType!.ToUpperInvariant())
                .ToDictionary(g => g.Key, g => g.Sum(e => e.SelfHelpGroupContribution));

            // Summary list: (SummaryType, TotalAmount, ContributionCount)
            var summaries = new List<(string SummaryType, decimal TotalAmount, int Count)>();

            // CPF Normal contribution summary
            summaries.Add(("01", totalCpfAmount, cpfEntries.Count));

            // Only these four SHG codes get summaries. Entries with any other type are left out of
            // both summaries and details, so the two always agree. The CPF summary row counts the
            // CPF detail records.
            if (shgTotals.TryGetValue("MBMF", out var mbmfTotal) && mbmfTotal > 0)
                summaries.Add(("02", mbmfTotal, cpfEntries.Count(e => e.SelfHelpGroupType?.ToUpperInvariant() == "MBMF" && e.SelfHelpGroupContribution > 0)));
            if (shgTotals.TryGetValue("SINDA", out var sindaTotal) && sindaTotal > 0)
                summaries.Add(("03", sindaTotal, cpfEntries.Count(e => e.SelfHelpGroupType?.ToUpperInvariant() == "SINDA" && e.SelfHelpGroupContribution > 0)));
            if (shgTotals.TryGetValue("CDAC", out var cdacTotal) && cdacTotal > 0)
                summaries.Add(("04", cdacTotal, cpfEntries.Count(e => e.SelfHelpGroupType?.ToUpperInvariant() == "CDAC" && e.SelfHelpGroupContribution > 0)));
            if (shgTotals.TryGetValue("ECF", out var ecfTotal) && ecfTotal > 0)
                summaries.Add(("05", ecfTotal, cpfEntries.Count(e => e.SelfHelpGroupType?.ToUpperInvariant() == "ECF" && e.SelfHelpGroupContribution > 0)));

            // SDL summary (if any)
            if (totalSdlAmount > 0)
                summaries.Add(("11", totalSdlAmount, sdlEntries.Count));

            // Summary rows are written in list order: 01, then 02 to 05 for the groups present,
            // then 11.
            foreach (var (stype, samount, scount) in summaries)
            {
                lines.Add(BuildRecord150('F', '0',
                    PadRight(csn.Uen, 10),
                    PadRight(csn.PaymentType, 3),
                    PadRight(csn.SerialNo, 2),
                    " ",                                           // filler
                    "01",                                          // file suffix
                    wageMonth,                                     // contribution for month
                    stype,                                         // summary type
                    FormatAmount12(samount),                       // total amount (12 digits)
                    scount.ToString("D7")                           // total number of contributions
                ));
            }

            // ── Detail Records (Mode F, Type 1) ────────────────────────
            // Layout (150 chars):
            //   [0]       Record Mode = F
            //   [1]       Record Type = 1
            //   [2-11]    Company UEN
            //   [12-14]   Payment Type
            //   [15-16]   Serial No
            //   [17]      Filler
            //   [18-19]   File suffix = "01"
            //   [20-25]   Wage Creation Month = YYYYMM
            //   [26-27]   Pay Type (2)
            //   [28-36]   Member's Account Number (9)
            //   [37-48]   Contribution Amount (12)
            //   [49-58]   CPF Ordinary Wage (10)
            //   [59-68]   CPF Additional Wage (10)
            //   [69]      Employment Status (1)
            //   [70-135]  Member's Name (66)
            //   [136-149] Filler spaces (14)

            foreach (var entry in cpfEntries)
            {
                var emp = entry.Employee;
                // The account number is fitted to exactly 9 characters. Longer IDs are cut and
                // shorter ones are space-padded.
                var accountNo = PadRight(GetCpfAccountNumber(emp), 9);
                // The name is upper-cased and cut to 66 characters to fill positions 70–135.
                var memberName = PadRight(emp.FullName.ToUpperInvariant(), 66);
                // The status is worked out against the run's period month, not against today's
                // date.
                var employmentStatus = GetEmploymentStatus(emp, payrollRun.PayrollPeriodYear, payrollRun.PayrollPeriodMonth);
                // The CPF detail amount is the employee and employer shares together, matching how
                // the 01 summary was summed.
                var cpfAmount = entry.EmployeeCpf + entry.EmployerCpf;

                // CPF Normal Contribution Record
                lines.Add(BuildRecord150('F', '1',
                    PadRight(csn.Uen, 10),
                    PadRight(csn.PaymentType, 3),
                    PadRight(csn.SerialNo, 2),
                    " ",                                           // filler
                    "01",                                          // file suffix
                    wageMonth,                                     // Wage Creation Month
                    "01",                                          // Pay Type = normal
                    accountNo,                                     // Member's Account Number
                    FormatAmount12(cpfAmount),                     // CPF Contribution Amount
                    FormatAmount10(entry.OrdinaryWage),            // CPF Ordinary Wage
                    FormatAmount10(entry.AdditionalWage),          // CPF Additional Wage
                    employmentStatus,                              // Employment Status
                    memberName                                     // Member's Name
                ));

                // Self-Help Group Contribution Record (if applicable)
                if (entry.SelfHelpGroupContribution > 0 && !string.IsNullOrEmpty(entry.SelfHelpGroupType))
                {
                    // This mapping must stay in step with the TryGetValue lookups above. Otherwise
                    // detail lines and summary totals would disagree.
                    var shgSummaryType = entry.SelfHelpGroupType.ToUpperInvariant() switch
                    {
                        "MBMF" => "02",
                        "SINDA" => "03",
                        "CDAC" => "04",
                        "ECF" => "05",
                        _ => null as string
                    };
                    // For an unknown SHG type the line is skipped rather than written with an
                    // empty pay type.
                    if (shgSummaryType is not null)
                    {
                        lines.Add(BuildRecord150('F', '1',
                            PadRight(csn.Uen, 10),
                            PadRight(csn.PaymentType, 3),
                            PadRight(csn.SerialNo, 2),
                            " ",                                   // filler
                            "01",                                  // file suffix
                            wageMonth,                             // Wage Creation Month
                            shgSummaryType,                        // SHG pay type
                            accountNo,                             // Member's Account Number
                            FormatAmount12(entry.SelfHelpGroupContribution), // SHG contribution amount
                            "0000000000",                            // Ordinary Wage — not applicable for SHG
                            "0000000000",                            // Additional Wage — not applicable for SHG
                            " ",                                   // Employment Status — N/A for SHG
                            memberName                             // Member's Name
                        ));
                    }
                }
            }

            // SDL Detail Records (pay type = 11)
            foreach (var entry in sdlEntries)
            {
                var emp = entry.Employee;
                var accountNo = PadRight(GetCpfAccountNumber(emp), 9);
                var memberName = PadRight(emp.FullName.ToUpperInvariant(), 66);

                // The SDL line uses GrossPay in the ordinary-wage field and zeros for additional
                // wage.
                lines.Add(BuildRecord150('F', '1',
                    PadRight(csn.Uen, 10),
                    PadRight(csn.PaymentType, 3),
                    PadRight(csn.SerialNo, 2),
                    " ",                                           // filler
                    "01",                                          // file suffix
                    wageMonth,                                     // Wage Creation Month
                    "11",                                          // Pay Type = SDL
                    accountNo,                                     // Member's Account Number
                    FormatAmount12(entry.Sdl),                     // SDL Amount
                    FormatAmount10(entry.GrossPay),                // CPF Ordinary Wage = Gross Pay
                    "0000000000",                                    // CPF Additional Wage — N/A for SDL
                    " ",                                           // Employment Status — N/A for SDL
                    memberName                                     // Member's Name
                ));
            }

            // ── File Footer (Mode F, Type 9) ───────────────────────────
            // Layout (150 chars):
            //   [0]       Record Mode = F
            //   [1]       Record Type = 9
            //   [2-11]    Company UEN
            //   [12-14]   Payment Type
            //   [15-16]   Serial No
            //   [17]      Filler
            //   [18-19]   File suffix = "01"
            //   [20-26]   Total No Of records (7) — including this footer
            //   [27-41]   Total amount (15) — sum of all payment summary amounts
            //   [42-149]  Filler spaces (108)
            var fileSeq = lines.Count + 1; // total includes footer
            // The footer amount is the sum of all summary rows, covering CPF, SHG and SDL
            // together. Example: CPF 2000.00 + CDAC 3.00 + SDL 11.25 gives 2014.25, written as
            // 000000000201425.
            var totalAmount = summaries.Sum(s => s.TotalAmount);

            // The record count includes the header, the summaries, the details and the footer
            // itself.
            lines.Add(BuildRecord150('F', '9',
                PadRight(csn.Uen, 10),
                PadRight(csn.PaymentType, 3),
                PadRight(csn.SerialNo, 2),
                " ",                                               // filler
                "01",                                              // file suffix
                fileSeq.ToString("D7"),                             // total number of records
                FormatAmount15(totalAmount)                       // total amount (15 digits)
            ));

            // No trailing CRLF after the footer
            var content = string.Join("\r\n", lines);

            // ASCII encoding turns any non-ASCII character into '?'. Each character takes one
            // byte, which keeps every record at 150 bytes.
            var fileBytes = System.Text.Encoding.ASCII.GetBytes(content);

            _logger.LogInformation(
                "Generated CPF EzPay FTP file for payroll run {PayrollRunId} ({Month}/{Year}) with {DetailCount} CPF entries, {RecordCount} total records",
                payrollRunId, payrollRun.PayrollPeriodMonth, payrollRun.PayrollPeriodYear,
                cpfEntries.Count, fileSeq);

            return Result.Success(fileBytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating CPF submission file for payroll run {PayrollRunId}", payrollRunId);
            return Result.Failure<byte[]>($"Error generating CPF submission file: {ex.Message}");
        }
    }

    // ─────────────────────────────────────────────────────────────
    //  CPF EzPay helper methods
    // ─────────────────────────────────────────────────────────────

    /// <summary>
    /// Builds a 150-character EzPay FTP record with the specified mode, type, and fields.
    /// Total structure: Mode(1) + Type(1) + fields + filler padding to exactly 150 chars.
    /// </summary>
    private static string BuildRecord150(char submissionMode, char recordType, params string[] segments)
    {
        // Every record is exactly 150 characters. Fields are positional, so each segment must
        // already be its exact width.
        var sb = new System.Text.StringBuilder(150);
        sb.Append(submissionMode);   // position 0: Record Mode
        sb.Append(recordType);       // position 1: Record Type

        foreach (var segment in segments)
        {
            sb.Append(segment);
        }

        // Pad with spaces to 150 characters
        if (sb.Length < 150)
        {
            // Short records are padded with spaces. This gives the trailing filler described in
            // each layout comment.
            sb.Append(' ', 150 - sb.Length);
        }
        else if (sb.Length > 150)
        {
            // Anything past position 150 is dropped without warning, so an oversized segment
            // pushes later fields off the end.
            sb.Length = 150;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Parses the CPF Submission Number string into its three components.
    ///
    /// Format: UEN (10 chars) + Payment Type (3 chars) + Serial Number (2 chars) = 15 chars total.
    ///
    /// Non-alphanumeric characters are stripped before parsing so that
    /// pasted values with invisible characters still work.
    /// Returns null if the cleaned string is not exactly 15 characters.
    /// </summary>
    private static CsnComponents? ParseCsn(string csn)
    {
        // Dropping separators and upper-casing means "201912345k-pte-01" and "201912345KPTE01"
        // both give the same 15 characters.
        var cleaned = new string(csn.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        // Only the total length is checked. The characters in each part are not validated.
        if (cleaned.Length != 15)
        {
            return null;
        }

        // Positions 0–9 are the UEN, 10–12 the payment type and 13–14 the serial number.
        return new CsnComponents(
            Uen: cleaned[..10],
            PaymentType: cleaned[10..13],
            SerialNo: cleaned[13..]
        );
    }

    private record CsnComponents(string Uen, string PaymentType, string SerialNo);

    /// <summary>Formats an amount as 12-digit zero-padded string with implicit 2 decimal places.</summary>
    private static string FormatAmount12(decimal amount) =>
        ((long)Math.Round(Math.Abs(amount) * 100m, MidpointRounding.AwayFromZero)).ToString("D12");

    /// <summary>Formats an amount as 10-digit zero-padded string with implicit 2 decimal places.</summary>
    private static string FormatAmount10(decimal amount) =>
        ((long)Math.Round(Math.Abs(amount) * 100m, MidpointRounding.AwayFromZero)).ToString("D10");

    /// <summary>Formats an amount as 15-digit zero-padded string with implicit 2 decimal places.</summary>
    private static string FormatAmount15(decimal amount) =>
        ((long)Math.Round(Math.Abs(amount) * 100m, MidpointRounding.AwayFromZero)).ToString("D15");

    /// <summary>
    /// Pads a string to the right with spaces (or truncates to the exact length).
    /// Strips invalid CPF characters: _ + $ < > : ; ? ! = [ ] ^ | " ~
    /// </summary>
    private static string PadRight(string value, int length)
    {
        // Strip characters not permitted in CPF file: _ + $ < > : ; ? ! = [ ] ^ | " ~
        var cleaned = (value ?? string.Empty)
            .Replace("_", " ").Replace("+", " ").Replace("$", " ")
            .Replace("<", " ").Replace(">", " ").Replace(":", " ")
            .Replace(";", " ").Replace("?", " ").Replace("!", " ")
            .Replace("=", " ").Replace("[", " ").Replace("]", " ")
            .Replace("^", " ").Replace("|", " ").Replace("\"", " ")
            .Replace("~", " ");

        // A value longer than the field is cut. For example, "ABCDEFGHIJK" at width 9 becomes
        // "ABCDEFGHI". Replacing characters keeps the length the same, so the cut matches the
        // input.
        if (cleaned.Length >= length)
        {
            return cleaned[..length];
        }

        // A null value becomes a field made entirely of spaces.
        return cleaned.PadRight(length);
    }

    /// <summary>
    /// Determines CPF employment status code for a specific wage-creation month.
    ///
    /// Codes:
    ///   O = Joined and left within the month
    ///   N = Joined within the month
    ///   L = Left within the month (last working date or resignation date)
    ///   E = Existing employee
    /// </summary>
    private static string GetEmploymentStatus(Employee emp, int year, int month)
    {
        // The period runs from the first to the last day of the month. For example, 2024-02 covers
        // 1 Feb to 29 Feb.
        var periodStart = new DateTime(year, month, 1);
        var periodEnd = periodStart.AddMonths(1).AddDays(-1);

        // Leaving counts if either the last working date or the resignation date falls in the
        // month.
        var isNewHire = emp.DateJoined >= periodStart && emp.DateJoined <= periodEnd;
        var isOldEmployee = (emp.LastWorkingDate.HasValue
                             && emp.LastWorkingDate.Value >= periodStart
                             && emp.LastWorkingDate.Value <= periodEnd)
                            || (emp.DateResigned.HasValue
                                && emp.DateResigned.Value >= periodStart
                                && emp.DateResigned.Value <= periodEnd);

        // The combined check must come first, or a same-month join and leave would return N.
        if (isNewHire && isOldEmployee) return "O";
        if (isNewHire) return "N";
        if (isOldEmployee) return "L";
        return "E";
    }

    private async Task SaveTaxFormAsync(int employeeId, TaxFormType formType, int taxYear, string formDataJson, CancellationToken ct)
    {
        // There is at most one form per employee, form type and year. Regenerating a form replaces
        // its data and puts it back to Draft.
        var existing = (await _taxFormRepo.FindAsync(
            tf => tf.EmployeeId == employeeId && tf.FormType == formType && tf.TaxYear == taxYear,
            ct)).FirstOrDefault();

        if (existing is not null)
        {
            existing.FormData = formDataJson;
            existing.Status = "Draft";
            // Times are stored in UTC, while the CPF file header uses local time.
            existing.GeneratedAt = DateTime.UtcNow;
            await _taxFormRepo.UpdateAsync(existing, ct);
        }
        else
        {
            var taxForm = new TaxForm
            {
                EmployeeId = employeeId,
                FormType = formType,
                TaxYear = taxYear,
                FormData = formDataJson,
                Status = "Draft",
                GeneratedAt = DateTime.UtcNow
            };
            await _taxFormRepo.AddAsync(taxForm, ct);
        }

        await _unitOfWork.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The document number is used before Nric. Whitespace-only values are treated as missing, and
    /// the result is empty when both are missing.
    /// </summary>
    private static string GetIdNumber(Employee employee)
    {
        // Prefer IdDocumentNumber (full passport/FIN number), fall back to Nric
        if (!string.IsNullOrWhiteSpace(employee.IdDocumentNumber))
            return employee.IdDocumentNumber;
        if (!string.IsNullOrWhiteSpace(employee.Nric))
            return employee.Nric;
        return string.Empty;
    }

    private static string GetIdType(Employee employee)
    {
        // Any document type other than NRIC or Passport is shown as "Others".
        return employee.IdDocumentType switch
        {
            IdDocumentType.NricFin => "NRIC/FIN",
            IdDocumentType.Passport => "Passport",
            _ => "Others"
        };
    }

    private static string GetAisIdTypeCode(Employee employee)
    {
        // The AIS code is chosen only from the document type, even if GetIdNumber ended up using
        // the Nric value.
        return employee.IdDocumentType switch
        {
            IdDocumentType.NricFin => "3",      // NRIC
            IdDocumentType.Passport => "6",   // FIN
            _ => "5"                           // Others
        };
    }

    /// <summary>
    /// Gets the CPF account number for an employee.
    /// Uses IdDocumentNumber for NRIC employees, falls back to Nric or IdDocumentNumber.
    /// </summary>
    private static string GetCpfAccountNumber(Employee employee)
    {
        // For NRIC holders the document number is used when it has content. Blank values fall
        // through.
        if (employee.IdDocumentType == IdDocumentType.NricFin && !string.IsNullOrWhiteSpace(employee.IdDocumentNumber))
        {
            return employee.IdDocumentNumber;
        }

        // A blank Nric falls through to IdDocumentNumber.
        return !string.IsNullOrWhiteSpace(employee.Nric) ? employee.Nric : employee.IdDocumentNumber ?? string.Empty;
    }

    /// <summary>
    /// Converts a decimal amount to cents (integer) for the AIS file format.
    /// E.g., 1234.56 becomes 123456.
    /// </summary>
    private static long ToCents(decimal amount)
    {
        // The sign is kept here, unlike the EzPay formatters that use the absolute value.
        // Midpoints round away from zero, so 0.005 becomes 1 cent.
        return (long)Math.Round(amount * 100, MidpointRounding.AwayFromZero);
    }
}
