using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// A monthly pay item in effect from EffectiveFrom; a null EffectiveTo means it has no end.
/// </summary>
public class SalaryComponent : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public PayComponentType ComponentType { get; set; }
    public string ComponentName { get; set; } = "";
    public decimal Amount { get; set; }
    public DateTime EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
}
