using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

/// <summary>
/// Links a user to a company; IsDefault marks the company chosen at sign-in.
/// </summary>
public class UserCompany : IEntity
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; } = null!;
    public int CompanyId { get; set; }
    public Company Company { get; set; } = null!;
    public bool IsDefault { get; set; }
}
