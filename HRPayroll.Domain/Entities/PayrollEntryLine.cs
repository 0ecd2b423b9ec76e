/*
 * Holds one named amount on a payroll entry; PayrollEntryId links it to that entry and SortOrder
 * holds its position among the entry's lines.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// LineType is Earning, Deduction or EmployerCost.
/// </summary>
public class PayrollEntryLine : IEntity
{
    public int Id { get; set; }
    public int PayrollEntryId { get; set; }
    public string LineType { get; set; } = "";
    public string ComponentName { get; set; } = "";
    public decimal Amount { get; set; }
    public int SortOrder { get; set; }
}
