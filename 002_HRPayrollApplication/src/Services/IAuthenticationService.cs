/*
 * Controls access to accounts and companies: login and registration with a PIN, PIN changes,
 * current-user lookup, logout, and listing, switching, creating or deactivating companies. Six of
 * the nine members return Result, which carries an error string on failure.
 */
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;

namespace HRPayroll.Application.Services;

public interface IAuthenticationService
{
    Task<Result<AuthResultDto>> LoginAsync(string email, string pin);
    Task<Result<AuthResultDto>> RegisterAsync(string email, string phone, string pin, string fullName);
    Task<Result> ChangePinAsync(int userId, string currentPin, string newPin);
    Task<UserDto?> GetCurrentUserAsync();
    Task LogoutAsync();
    Task<IReadOnlyList<CompanyDto>> GetUserCompaniesAsync();
    Task<Result> SwitchCompanyAsync(int companyId);
    Task<Result<CompanyDto>> CreateCompanyAsync(string name, string uen);
    Task<Result> DeactivateCompanyAsync(int companyId);
}
