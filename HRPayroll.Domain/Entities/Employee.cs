/*
 * An employee of one company. It holds identity and residency details, pay currency and CPF
 * applicability, job and employment dates, bank details and payment mode. It also links to a
 * department, salary components, documents and leave entitlements.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class Employee : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public string EmployeeCode { get; set; } = "";
    public string FullName { get; set; } = "";
    public string? PreferredName { get; set; }
    public string? Nric { get; set; }
    public IdDocumentType IdDocumentType { get; set; }
    public string? IdDocumentNumber { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public DateTime DateOfBirth { get; set; }
    public Gender Gender { get; set; }
    public Nationality Nationality { get; set; }
    /// <summary>
    /// Nullable, so an employee can have no PR status at all.
    /// </summary>
    public PrStatus? PrStatus { get; set; }
    public Race Race { get; set; }
    public SelfHelpGroup SelfHelpGroup { get; set; }
    public MaritalStatus MaritalStatus { get; set; }
    /// <summary>
    /// A new employee defaults to "SG" residency, a Singapore base, CPF applicability and "Bank
    /// Transfer" until these are set otherwise.
    /// </summary>
    public string CountryOfResidency { get; set; } = "SG";
    public bool IsSingaporeBased { get; set; } = true;
    public bool IsCpfApplicable { get; set; } = true;
    public PayCurrency PayCurrency { get; set; }
    public string Designation { get; set; } = "";
    public EmploymentType EmploymentType { get; set; }
    public DateTime DateJoined { get; set; }
    public DateTime? DateResigned { get; set; }
    public DateTime? LastWorkingDate { get; set; }
    public string? BankName { get; set; }
    public string? BankCode { get; set; }
    public string? BranchCode { get; set; }
    public string? AccountNumber { get; set; }
    public string PaymentMode { get; set; } = "Bank Transfer";
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Nullable: an employee need not belong to any department.
    /// </summary>
    public int? DepartmentId { get; set; }
    public Department? Department { get; set; }
    /// <summary>
    /// The collections start as empty lists rather than null, so a new employee can be added to
    /// without a null check.
    /// </summary>
    public ICollection<SalaryComponent> SalaryComponents { get; set; } = new List<SalaryComponent>();
    public ICollection<HrDocument> Documents { get; set; } = new List<HrDocument>();
    public ICollection<LeaveEntitlement> LeaveEntitlements { get; set; } = new List<LeaveEntitlement>();
}
