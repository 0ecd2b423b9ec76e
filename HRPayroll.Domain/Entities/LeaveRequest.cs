/*
 * One employee's leave request: type, date range, day count, half-day flag, status and approval
 * details.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// Status is one of Pending, Approved, Rejected or Cancelled.
/// </summary>
public class LeaveRequest : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public LeaveType LeaveType { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public decimal NumberOfDays { get; set; }
    public bool IsHalfDay { get; set; }
    /// <summary>
    /// A new request starts as "Pending"; ApprovedBy, ApprovedAt and RejectionReason are nullable
    /// and start empty.
    /// </summary>
    public string Status { get; set; } = "Pending";
    public int? ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public string? RejectionReason { get; set; }
}
