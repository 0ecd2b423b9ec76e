using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// A generated tax form; FormData holds the form as JSON.
/// </summary>
public class TaxForm : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public int EmployeeId { get; set; }
    public TaxFormType FormType { get; set; }
    public int TaxYear { get; set; }
    public string FormData { get; set; } = "";
    public string Status { get; set; } = "Draft";
    public DateTime GeneratedAt { get; set; }
}
