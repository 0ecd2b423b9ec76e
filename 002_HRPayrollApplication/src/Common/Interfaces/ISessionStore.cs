/*
 * Holds the session's user, role and company. SetSession fills these values, SetCompany changes
 * only the company, and Clear wipes the session. The store also carries a pending shared-session
 * flag and email.
 */
namespace HRPayroll.Application.Common.Interfaces;

public interface ISessionStore
{
    int? UserId { get; }
    int? CompanyId { get; }
    string? CompanyName { get; }
    string? Email { get; }
    string? Role { get; }
    bool IsAuthenticated { get; }
    bool HasPendingSharedSession { get; }
    string? PendingEmail { get; }

    void SetSession(int userId, string email, string role, int? companyId, string? companyName);
    void SetCompany(int companyId, string companyName);
    void Clear();
}
