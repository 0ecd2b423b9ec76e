using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// A document kept on an employee's file (table HrDocuments).
/// </summary>
public class HrDocument : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public string FileName { get; set; } = "";
    public bool IsActive { get; set; } = true;
}
