/*
 * Exposes the signed-in user's identity, role and active company; of these members only
 * CompanyName can be set.
 */
namespace HRPayroll.Application.Common.Interfaces;

public interface ICurrentUserService
{
    int? UserId { get; }
    int? CompanyId { get; }
    string? CompanyName { get; set; }
    string? Email { get; }
    string? Role { get; }
    bool IsAuthenticated { get; }
}
