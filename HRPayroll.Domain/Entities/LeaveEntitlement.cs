/*
 * One employee's allowance of one leave type for one year. All day counts are decimals, so
 * fractions such as 0.5 can be stored.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class LeaveEntitlement : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public LeaveType LeaveType { get; set; }
    public int Year { get; set; }
    public decimal EntitledDays { get; set; }
    public decimal CarriedForwardDays { get; set; }
    public decimal UsedDays { get; set; }
    /// <summary>
    /// BalanceDays does not subtract pending days: 14 entitled plus 2 carried forward minus 5 used
    /// gives 11, whatever is pending.
    /// </summary>
    public decimal PendingDays { get; set; }

    /// <summary>
    /// Derived, not stored: what is left after the days already taken.
    /// </summary>
    public decimal BalanceDays => EntitledDays + CarriedForwardDays - UsedDays;
}
