/*
 * Stores one company holiday: a name and date, a separate Year, a recurring flag and optional
 * remarks.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class PublicHoliday : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public string Name { get; set; } = "";
    public DateTime Date { get; set; }
    public int Year { get; set; }
    public bool IsRecurring { get; set; }
    public string? Remarks { get; set; }
}
