/*
 * One attendance row: the employee and company, the day, optional clock-in and clock-out times, a
 * status, and worked and overtime hours stored as values.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// One employee's attendance on one day.
/// </summary>
public class AttendanceRecord : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public Employee Employee { get; set; } = null!;
    public DateTime Date { get; set; }
    /// <summary>
    /// Null when that time was not recorded.
    /// </summary>
    public DateTime? ClockIn { get; set; }
    public DateTime? ClockOut { get; set; }
    public AttendanceStatus Status { get; set; }
    public decimal WorkedHours { get; set; }
    public decimal OvertimeHours { get; set; }
    public string? Remarks { get; set; }
}
