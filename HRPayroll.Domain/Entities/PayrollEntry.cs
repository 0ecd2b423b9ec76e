/*
 * Holds the results of a payroll calculation rather than the calculation itself. It covers the pay
 * parts, ordinary and additional wage, gross pay, CPF, Sdl and self-help group deductions, net pay
 * and payslip state. Each is a plain field set by whatever runs payroll.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// One employee's pay for a run; Lines hold the payslip's earnings, deductions and employer costs.
/// </summary>
public class PayrollEntry : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    /// <summary>
    /// Links to its run and its employee both by id and by navigation property; both navigation
    /// properties are declared non-null.
    /// </summary>
    public int PayrollRunId { get; set; }
    public PayrollRun PayrollRun { get; set; } = null!;
    public int EmployeeId { get; set; }
    public Employee Employee { get; set; } = null!;
    public decimal BasicSalary { get; set; }
    public decimal TotalFixedAllowances { get; set; }
    public decimal TotalVariableAllowances { get; set; }
    public decimal OvertimeHours { get; set; }
    public decimal OvertimeAmount { get; set; }
    public decimal BonusAmount { get; set; }
    public decimal CommissionAmount { get; set; }
    public decimal OrdinaryWage { get; set; }
    public decimal AdditionalWage { get; set; }
    public decimal GrossPay { get; set; }
    public decimal EmployeeCpf { get; set; }
    public decimal EmployerCpf { get; set; }
    public decimal TotalCpf { get; set; }
    public decimal Sdl { get; set; }
    public decimal SelfHelpGroupContribution { get; set; }
    /// <summary>
    /// The group's name as text; null when not set.
    /// </summary>
    public string? SelfHelpGroupType { get; set; }
    public decimal OtherDeductions { get; set; }
    public decimal TotalDeductions { get; set; }
    public decimal NetPay { get; set; }
    /// <summary>
    /// PayslipGenerated starts false and PayslipFilePath starts null.
    /// </summary>
    public bool PayslipGenerated { get; set; }
    public string? PayslipFilePath { get; set; }
    public ICollection<PayrollEntryLine> Lines { get; set; } = new List<PayrollEntryLine>();
}
