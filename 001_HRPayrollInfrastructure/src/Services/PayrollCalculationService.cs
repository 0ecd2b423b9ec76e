/*
 * Computes a monthly payroll run for every active employee, then lets a calculated run be
 * finalized and announced to other systems. CalculatePayrollAsync creates a run for the period or
 * reuses a Draft or Calculated one. It builds one entry per eligible employee through
 * CalculateEmployeeEntry, adds the entry totals onto the run, and saves once. Each entry combines
 * effective salary components with overtime, CPF, SDL and self-help group amounts, and adds
 * itemised earning, deduction and employer-cost lines. FinalizePayrollAsync accepts only a
 * Calculated or Reviewed run, saves it as Finalized, and then publishes a summary event whose
 * failure is logged rather than returned.
 */
using Microsoft.Extensions.Logging;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Infrastructure.Services;

public class PayrollCalculationService : IPayrollCalculationService
{
    private readonly IEmployeeRepository _employeeRepo;
    private readonly IPayrollRepository _payrollRepo;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ICpfCalculationService _cpfService;
    private readonly ISdlCalculationService _sdlService;
    private readonly ISelfHelpGroupService _shgService;
    private readonly IOvertimeCalculationService _overtimeService;
    private readonly IAttendanceService _attendanceService;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IRepository<Company> _companyRepo;
    /// <summary>
    /// Key/value settings; only "Payroll:DefaultOtMultiplier" is read here, to override the
    /// overtime multiplier.
    /// </summary>
    private readonly IRepository<CompanySetting> _companySettingRepo;
    private readonly ICurrentUserService _currentUser;
    /// <summary>
    /// Sends the finalization summary to downstream systems after a run is committed.
    /// </summary>
    private readonly Quaverix.AppBridge.IIntegrationEventPublisher _eventPublisher;
    private readonly ILogger<PayrollCalculationService> _logger;

    public PayrollCalculationService(
        IEmployeeRepository employeeRepo, IPayrollRepository payrollRepo,
        IUnitOfWork unitOfWork, ICpfCalculationService cpfService,
        ISdlCalculationService sdlService, ISelfHelpGroupService shgService,
        IOvertimeCalculationService overtimeService,
        IAttendanceService attendanceService, IDateTimeProvider dateTimeProvider,
        IRepository<Company> companyRepo, IRepository<CompanySetting> companySettingRepo,
        ICurrentUserService currentUser, Quaverix.AppBridge.IIntegrationEventPublisher eventPublisher,
        ILogger<PayrollCalculationService> logger)
    {
        _employeeRepo = employeeRepo;
        _payrollRepo = payrollRepo;
        _unitOfWork = unitOfWork;
        _cpfService = cpfService;
        _sdlService = sdlService;
        _shgService = shgService;
        _overtimeService = overtimeService;
        _attendanceService = attendanceService;
        _dateTimeProvider = dateTimeProvider;
        _companyRepo = companyRepo;
        _companySettingRepo = companySettingRepo;
        _currentUser = currentUser;
        _eventPublisher = eventPublisher;
        _logger = logger;
    }

    public async Task<Result> CalculatePayrollAsync(int year, int month, CancellationToken ct = default)
    {
        // Check if already finalized
        var existing = await _payrollRepo.GetByPeriodAsync(year, month, ct);
        // Recalculation is allowed only while the run is Draft or Calculated. Any later status,
        // such as Reviewed or Finalized, returns a failure and leaves the run untouched.
        if (existing is not null && existing.Status != PayrollStatus.Draft && existing.Status != PayrollStatus.Calculated)
            return Result.Failure($"Payroll for {month:D2}/{year} is already in status: {existing.Status}");

        var employees = await _employeeRepo.GetActiveEmployeesAsync();
        if (employees.Count == 0) return Result.Failure("No active employees found.");

        // Get overtime multiplier from CompanySetting
        decimal otMultiplier = 1.5m;
        var companyId = _currentUser.CompanyId;
        if (companyId.HasValue)
        {
            var settings = await _companySettingRepo.GetAllAsync();
            var otSetting = settings.FirstOrDefault(s => s.Key == "Payroll:DefaultOtMultiplier");
            if (otSetting != null && decimal.TryParse(otSetting.Value, out var parsed))
                otMultiplier = parsed;
        }

        // A recalculation reuses the existing run object, so its id, RunDate and Status carry over
        // until the status is set to Calculated below.
        var payrollRun = existing ?? new PayrollRun
        {
            PayrollPeriodYear = year,
            PayrollPeriodMonth = month,
            RunDate = _dateTimeProvider.UtcNow,
            Status = PayrollStatus.Draft
        };

        // Only a newly created run is handed to the repository; an existing one is already
        // tracked.
        if (existing is null) await _payrollRepo.AddAsync(payrollRun);

        // Clear previous entries if recalculating
        if (existing is not null && payrollRun.Entries.Count > 0)
        {
            // Old entries are removed and saved before new ones are added, so a recalculation
            // never mixes old and new entries in the same run.
            payrollRun.Entries.Clear();
            await _unitOfWork.SaveChangesAsync(ct);
        }

        var contributionMonth = new DateTime(year, month, 1);
        // Running totals start at zero and gather only the employees who actually receive an
        // entry.
        decimal totalGross = 0, totalNet = 0, totalEeCpf = 0, totalErCpf = 0, totalSdl = 0;

        foreach (var employee in employees)
        {
            // Skips anyone who joined after the last day of the period. For February 2024,
            // contributionMonth is 1 Feb, AddMonths(1) gives 1 Mar, and AddDays(-1) gives 29 Feb.
            // An employee who joined on 1 Mar is skipped.
            if (employee.DateJoined > contributionMonth.AddMonths(1).AddDays(-1)) continue; // Not yet joined

            var entry = await CalculateEmployeeEntry(employee, payrollRun, year, month, contributionMonth, otMultiplier, ct);
            payrollRun.Entries.Add(entry);

            totalGross += entry.GrossPay;
            totalNet += entry.NetPay;
            totalEeCpf += entry.EmployeeCpf;
            totalErCpf += entry.EmployerCpf;
            totalSdl += entry.Sdl;
        }

        payrollRun.TotalGrossPay = totalGross;
        payrollRun.TotalNetPay = totalNet;
        payrollRun.TotalEmployeeCpf = totalEeCpf;
        payrollRun.TotalEmployerCpf = totalErCpf;
        payrollRun.TotalSdl = totalSdl;
        // Counts entries rather than active employees, so employees skipped for joining late are
        // not included.
        payrollRun.EmployeeCount = payrollRun.Entries.Count;
        payrollRun.Status = PayrollStatus.Calculated;

        // One save commits the run, its entries with their lines, and the totals together.
        await _unitOfWork.SaveChangesAsync(ct);

        _logger.LogInformation("Payroll calculated for {Month}/{Year}: {Count} employees, gross={Gross:C}",
            month, year, payrollRun.EmployeeCount, totalGross);

        return Result.Success();
    }

    private async Task<PayrollEntry> CalculateEmployeeEntry(
        Employee employee, PayrollRun run, int year, int month,
        DateTime contributionMonth, decimal otMultiplier, CancellationToken ct)
    {
        // A component counts if it started on or before the 1st of the month and has no end date
        // or ends on or after the 1st. A component effective from 15 January is left out of
        // January and included from February.
        var salaryComponents = employee.SalaryComponents
            .Where(s => s.EffectiveFrom <= contributionMonth && (s.EffectiveTo == null || s.EffectiveTo >= contributionMonth))
            .ToList();

        decimal basicSalary = salaryComponents.Where(s => s.ComponentType == PayComponentType.BasicSalary).Sum(s => s.Amount);
        decimal fixedAllowances = salaryComponents.Where(s => s.ComponentType == PayComponentType.FixedAllowance).Sum(s => s.Amount);
        decimal variableAllowances = salaryComponents.Where(s => s.ComponentType == PayComponentType.VariableAllowance).Sum(s => s.Amount);
        decimal deductions = salaryComponents.Where(s => s.ComponentType == PayComponentType.Deduction).Sum(s => s.Amount);

        // Ordinary wage is basic plus fixed allowances; variable allowances are treated as
        // additional wage for CPF.
        decimal ordinaryWage = basicSalary + fixedAllowances;
        decimal additionalWage = variableAllowances;
        decimal grossPay = ordinaryWage + additionalWage;

        // Overtime Calculation (Automated) — only for basic salary ≤ $4,500/mth
        decimal overtimeHours = 0;
        decimal overtimeAmount = 0;
        var monthlyOtHours = await _attendanceService.GetMonthlyOvertimeHoursAsync(employee.Id, year, month, ct);
        // Overtime is paid only when attendance reports hours and basic salary is at most 4,500. A
        // basic of 4,500 qualifies; 4,500.01 does not. Fixed allowances do not count toward this
        // limit.
        if (monthlyOtHours > 0 && basicSalary <= 4500m)
        {
            var otResult = _overtimeService.Calculate(basicSalary, monthlyOtHours, otMultiplier);
            overtimeHours = otResult.OvertimeHours;
            overtimeAmount = otResult.TotalOvertimeAmount;
            grossPay += overtimeAmount;
        }

        // CPF calculation
        decimal ytdOw = await _payrollRepo.GetYtdOrdinaryWageAsync(employee.Id, year, month, ct);
        decimal ytdAw = await _payrollRepo.GetYtdAdditionalWageAsync(employee.Id, year, month, ct);

        decimal sdl = 0, shgContribution = 0;
        var selfHelpGroup = employee.SelfHelpGroup;

        // SDL is computed on gross pay including overtime, for every employee, whether or not CPF
        // applies.
        sdl = _sdlService.Calculate(grossPay);

        CpfCalculationResultDto cpfResult;
        if (employee.IsCpfApplicable)
        {
            // Age is computed for the payroll year and month, not for today's date.
            int age = AgeCalculator.GetAgeForCpf(employee.DateOfBirth, year, month);
            cpfResult = _cpfService.Calculate(ordinaryWage, additionalWage, age, employee.Nationality, employee.PrStatus, ytdOw, ytdAw);
            // Self-help group contribution is computed only for CPF-applicable employees; it is
            // deducted from the employee's pay.
            shgContribution = _shgService.Calculate(selfHelpGroup, grossPay);
        }
        else
        {
            // A non-CPF employee gets zero contributions, while the result still carries the full
            // ordinary and additional wages, which the entry stores as its wages.
            cpfResult = new CpfCalculationResultDto(0, 0, 0, ordinaryWage, additionalWage, 0, 0);
        }

        // Net pay equals gross minus employee CPF, SHG and component deductions. Gross 3,000,
        // employee CPF 600, SHG 2 and deductions 50 give net 2,348. SDL does not reduce it.
        decimal netPay = grossPay - cpfResult.EmployeeContribution - shgContribution - deductions;

        // OrdinaryWage and AdditionalWage come from the CPF result's capped values, while GrossPay
        // keeps the uncapped amounts plus overtime. TotalDeductions includes employee CPF, SHG and
        // component deductions; OtherDeductions holds only the component deductions.
        var entry = new PayrollEntry
        {
            PayrollRunId = run.Id,
            EmployeeId = employee.Id,
            BasicSalary = basicSalary,
            TotalFixedAllowances = fixedAllowances,
            TotalVariableAllowances = variableAllowances,
            OrdinaryWage = cpfResult.CappedOrdinaryWage,
            AdditionalWage = cpfResult.CappedAdditionalWage,
            GrossPay = grossPay,
            EmployeeCpf = cpfResult.EmployeeContribution,
            EmployerCpf = cpfResult.EmployerContribution,
            TotalCpf = cpfResult.TotalContribution,
            Sdl = sdl,
            SelfHelpGroupContribution = shgContribution,
            SelfHelpGroupType = selfHelpGroup.ToString(),
            TotalDeductions = deductions + cpfResult.EmployeeContribution + shgContribution,
            OvertimeHours = overtimeHours,
            OvertimeAmount = overtimeAmount,
            OtherDeductions = deductions,
            NetPay = netPay
        };

        // The shared counter numbers the lines in a fixed order: earnings, then employee
        // deductions, then employer costs. Computed amounts are added only when above zero, while
        // every salary component always gets a line. For a basic of 3,000, one fixed allowance and
        // 600 employee CPF, the lines get sort orders 0, 1 and 2.
        int sort = 0;
        if (basicSalary > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "Earning", ComponentName = "Basic Salary", Amount = basicSalary, SortOrder = sort++ });

        foreach (var comp in salaryComponents.Where(s => s.ComponentType == PayComponentType.FixedAllowance))
            entry.Lines.Add(new PayrollEntryLine { LineType = "Earning", ComponentName = comp.ComponentName, Amount = comp.Amount, SortOrder = sort++ });

        foreach (var comp in salaryComponents.Where(s => s.ComponentType == PayComponentType.VariableAllowance))
            entry.Lines.Add(new PayrollEntryLine { LineType = "Earning", ComponentName = comp.ComponentName, Amount = comp.Amount, SortOrder = sort++ });

        if (overtimeAmount > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "Earning", ComponentName = $"Overtime ({overtimeHours:N1} hrs)", Amount = overtimeAmount, SortOrder = sort++ });

        if (cpfResult.EmployeeContribution > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "Deduction", ComponentName = "Employee CPF", Amount = cpfResult.EmployeeContribution, SortOrder = sort++ });

        if (shgContribution > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "Deduction", ComponentName = $"SHG ({selfHelpGroup})", Amount = shgContribution, SortOrder = sort++ });

        foreach (var comp in salaryComponents.Where(s => s.ComponentType == PayComponentType.Deduction))
            entry.Lines.Add(new PayrollEntryLine { LineType = "Deduction", ComponentName = comp.ComponentName, Amount = comp.Amount, SortOrder = sort++ });

        if (cpfResult.EmployerContribution > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "EmployerCost", ComponentName = "Employer CPF", Amount = cpfResult.EmployerContribution, SortOrder = sort++ });

        if (sdl > 0)
            entry.Lines.Add(new PayrollEntryLine { LineType = "EmployerCost", ComponentName = "SDL", Amount = sdl, SortOrder = sort++ });

        return entry;
    }

    public async Task<Result> FinalizePayrollAsync(int payrollRunId, CancellationToken ct = default)
    {
        var payrollRun = await _payrollRepo.GetWithEntriesAsync(payrollRunId, ct);
        if (payrollRun is null) return Result.Failure("Payroll run not found.");
        // Only Calculated or Reviewed runs can move to Finalized; a run in any other status
        // returns a failure unchanged.
        if (payrollRun.Status != PayrollStatus.Calculated && payrollRun.Status != PayrollStatus.Reviewed)
            return Result.Failure($"Cannot finalize payroll in status: {payrollRun.Status}");

        payrollRun.Status = PayrollStatus.Finalized;
        payrollRun.FinalizedAt = _dateTimeProvider.UtcNow;

        // The Finalized status is saved before the event is built, so a publishing failure below
        // cannot undo finalization.
        await _unitOfWork.SaveChangesAsync(ct);

        _logger.LogInformation("Payroll {Id} finalized for {Month}/{Year}",
            payrollRunId, payrollRun.PayrollPeriodMonth, payrollRun.PayrollPeriodYear);

        // Emit PayrollFinalized integration event for downstream Accounting/Finance system
        try
        {
            // Run totals come from the stored run fields. The SHG, overtime, allowance and
            // deduction totals are summed from the loaded entries, and deductions cover component
            // deductions only.
            var payload = new Quaverix.AppBridge.Payloads.PayrollFinalizedPayload
            {
                PayrollRunId = payrollRun.Id,
                PayrollPeriodYear = payrollRun.PayrollPeriodYear,
                PayrollPeriodMonth = payrollRun.PayrollPeriodMonth,
                FinalizedAt = payrollRun.FinalizedAt ?? _dateTimeProvider.UtcNow,
                TotalGrossPay = payrollRun.TotalGrossPay,
                TotalNetPay = payrollRun.TotalNetPay,
                TotalEmployeeCpf = payrollRun.TotalEmployeeCpf,
                TotalEmployerCpf = payrollRun.TotalEmployerCpf,
                TotalSdl = payrollRun.TotalSdl,
                TotalSelfHelpGroup = payrollRun.Entries.Sum(e => e.SelfHelpGroupContribution),
                TotalOvertimeAmount = payrollRun.Entries.Sum(e => e.OvertimeAmount),
                TotalAllowances = payrollRun.Entries.Sum(e => e.TotalFixedAllowances + e.TotalVariableAllowances),
                TotalDeductions = payrollRun.Entries.Sum(e => e.OtherDeductions),
                Employees = payrollRun.Entries.Select(e => new Quaverix.AppBridge.Payloads.EmployeePayrollSummary
                {
                    EmployeeCode = e.Employee?.EmployeeCode ?? "",
                    EmployeeName = e.Employee?.FullName ?? "",
                    Department = e.Employee?.Department?.Name,
                    BasicSalary = e.BasicSalary,
                    GrossPay = e.GrossPay,
                    NetPay = e.NetPay,
                    EmployeeCpf = e.EmployeeCpf,
                    EmployerCpf = e.EmployerCpf,
                    Sdl = e.Sdl
                }).ToList()
            };

            // Publishes under the "PayrollFinalized" event name and the "CriticalAccounting"
            // channel, tagged with the run's company id.
            await _eventPublisher.PublishAsync(
                "PayrollFinalized",
                "CriticalAccounting",
                payload,
                payrollRun.CompanyId,
                null,
                ct);

            _logger.LogInformation("Published PayrollFinalized event for payroll run {Id}", payrollRun.Id);
        }
        catch (Exception ex)
        {
            // Log but don't fail finalization if event publishing fails
            _logger.LogError(ex, "Failed to publish PayrollFinalized event for payroll run {Id}", payrollRun.Id);
        }

        // Success is returned once the run is saved, even if publishing threw and was only logged.
        return Result.Success();
    }
}
