using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// One key and value per row, such as "Cpf:SubmissionNumber".
/// </summary>
public class CompanySetting : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public string Key { get; set; } = "";
    public string Value { get; set; } = "";
}
