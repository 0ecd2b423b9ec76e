/*
 * Records one company's payroll for a period year and month: status, run and finalization times,
 * headcount, summed pay, CPF and SDL totals, and its entries.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class PayrollRun : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int PayrollPeriodYear { get; set; }
    public int PayrollPeriodMonth { get; set; }
    public DateTime RunDate { get; set; }
    public PayrollStatus Status { get; set; }
    public DateTime? FinalizedAt { get; set; }
    public int EmployeeCount { get; set; }
    public decimal TotalGrossPay { get; set; }
    public decimal TotalNetPay { get; set; }
    public decimal TotalEmployeeCpf { get; set; }
    public decimal TotalEmployerCpf { get; set; }
    public decimal TotalSdl { get; set; }
    /// <summary>
    /// Starts empty, not null, so entries can be added before saving.
    /// </summary>
    public ICollection<PayrollEntry> Entries { get; set; } = new List<PayrollEntry>();
}
