/*
 * A department of one company, with a name, a code and an active flag that starts true.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class Department : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
}
