/*
 * Holds one imported employee row; dates and coded fields stay as text, while the two flags and
 * the salary are already typed.
 */
namespace HRPayroll.Application.DTOs;

/// <summary>
/// One row of the employee import sheet as read, the enum and date columns still as text.
/// </summary>
public class EmployeeImportDto
{
    /// <summary>
    /// The sheet row the values came from.
    /// </summary>
    public int RowNumber { get; set; }
    public string FullName { get; set; } = "";
    public string? PreferredName { get; set; }
    public string? IdDocumentType { get; set; }
    public string? IdDocumentNumber { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string? DateOfBirth { get; set; }
    public string? Gender { get; set; }
    public string? Nationality { get; set; }
    public string? PrStatus { get; set; }
    public string? Race { get; set; }
    public string? MaritalStatus { get; set; }
    public string? CountryOfResidency { get; set; }
    /// <summary>
    /// Unset flags stay false and an unset BasicSalary stays 0, so an empty cell cannot be told
    /// apart from an explicit false or zero.
    /// </summary>
    public bool IsSingaporeBased { get; set; }
    public bool IsCpfApplicable { get; set; }
    public string? PayCurrency { get; set; }
    public string? Designation { get; set; }
    public string? EmploymentType { get; set; }
    public string? DateJoined { get; set; }
    public decimal BasicSalary { get; set; }
    public string? BankName { get; set; }
    public string? BankCode { get; set; }
    public string? BranchCode { get; set; }
    public string? AccountNumber { get; set; }
}
