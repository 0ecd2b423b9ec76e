/*
 * Signs users in by email and a BCrypt-hashed PIN read through the EF Core context, and keeps the
 * signed-in identity and selected company in a shared CurrentUserService, mirrored into an
 * optional session store. Login and registration fill that state. The company methods then use its
 * UserId to limit their work to companies linked to the user through the UserCompanies junction
 * table. Switching, listing and deactivation bypass the context's query filters so companies other
 * than the current one can be found, and the junction-table condition restricts what they return.
 * Logout clears the shared state and the session.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;

namespace HRPayroll.Infrastructure.Services;

public class LocalAuthenticationService : IAuthenticationService
{
    private readonly HRPayrollDbContext _context;
    /// <summary>
    /// Held as the concrete type, whose identity and company properties this class assigns; the
    /// constructor cast throws InvalidCastException if another ICurrentUserService implementation
    /// is injected.
    /// </summary>
    private readonly CurrentUserService _currentUserService;
    /// <summary>
    /// Optional; every use goes through ?. so a missing store only skips session persistence.
    /// </summary>
    private readonly ISessionStore? _sessionStore;

    public LocalAuthenticationService(HRPayrollDbContext context, ICurrentUserService currentUserService, ISessionStore? sessionStore = null)
    {
        _context = context;
        _currentUserService = (CurrentUserService)currentUserService;
        _sessionStore = sessionStore;
    }

    public async Task<Result<AuthResultDto>> LoginAsync(string email, string pin)
    {
        // An inactive user is treated the same as an unknown email.
        var user = await _context.Users.FirstOrDefaultAsync(u => u.Email == email && u.IsActive);
        if (user is null)
            return Result.Failure<AuthResultDto>("Invalid email or PIN.");

        // Both failures return the same message, so the result does not show whether the email
        // exists.
        if (!BCrypt.Net.BCrypt.Verify(pin, user.PinHash))
            return Result.Failure<AuthResultDto>("Invalid email or PIN.");

        user.LastLoginAt = DateTime.UtcNow;
        await _context.SaveChangesAsync();

        SetCurrentUser(user);

        // Load companies via junction table, pick first/default
        var userCompanies = await _context.UserCompanies
            .Include(uc => uc.Company)
            .Where(uc => uc.UserId == user.Id)
            .ToListAsync();

        if (userCompanies.Any())
        {
            // The link flagged IsDefault wins; without one, the first link returned is used. A
            // user with no links leaves CompanyId and CompanyName unassigned by this method.
            var defaultCompany = userCompanies.FirstOrDefault(uc => uc.IsDefault) ?? userCompanies.First();
            _currentUserService.CompanyId = defaultCompany.CompanyId;
            _currentUserService.CompanyName = defaultCompany.Company.Name;
        }

        var companies = userCompanies.Select(uc => new CompanyDto(uc.CompanyId, uc.Company.Name, uc.Company.Uen, uc.IsDefault)).ToList();

        // The role is stored as its enum name, the form GetCurrentUserAsync later parses back.
        _sessionStore?.SetSession(user.Id, user.Email, user.Role.ToString(),
            _currentUserService.CompanyId, _currentUserService.CompanyName);

        var dto = MapToDto(user);
        return Result.Success(new AuthResultDto(true, null, dto, companies));
    }

    public async Task<Result<AuthResultDto>> RegisterAsync(string email, string phone, string pin, string fullName)
    {
        if (await _context.Users.AnyAsync(u => u.Email == email))
            return Result.Failure<AuthResultDto>("Email already registered.");

        // Length must be 4 to 8 characters inclusive, so a 3- or 9-character PIN fails.
        if (pin.Length < 4 || pin.Length > 8)
            return Result.Failure<AuthResultDto>("PIN must be 4-8 digits.");

        // Evaluated before the new user is added: the very first account becomes Admin and every
        // later one Employee.
        var isFirstUser = !await _context.Users.AnyAsync();

        var user = new User
        {
            Email = email,
            PhoneNumber = phone,
            PinHash = BCrypt.Net.BCrypt.HashPassword(pin),
            FullName = fullName,
            Role = isFirstUser ? UserRole.Admin : UserRole.Employee,
            IsActive = true,
            LastLoginAt = DateTime.UtcNow
        };

        _context.Users.Add(user);
        // Saved here so user.Id holds its stored key before it is copied into the current user,
        // the company link and the session.
        await _context.SaveChangesAsync();

        SetCurrentUser(user);

        // Auto-create default company if none exists (direct DB, bypasses CompanyId filter)
        var existingCompany = await _context.Companies.FirstOrDefaultAsync();
        // An existing company is reused, so the placeholder is created only when no company exists
        // yet; each new user gets a default link to whichever company the query returns first.
        if (existingCompany is null)
        {
            existingCompany = new Company { Name = "My Company Pte Ltd" };
            _context.Companies.Add(existingCompany);
            // Saved before the link below so existingCompany.Id is set.
            await _context.SaveChangesAsync();
        }

        // Create user-company link
        _context.UserCompanies.Add(new UserCompany
        {
            UserId = user.Id,
            CompanyId = existingCompany.Id,
            IsDefault = true
        });
        await _context.SaveChangesAsync();

        // The new user's current company is the one just linked, matching IsDefault true on the
        // link.
        _currentUserService.CompanyId = existingCompany.Id;
        _currentUserService.CompanyName = existingCompany.Name;

        var companies = new List<CompanyDto>
        {
            new(existingCompany.Id, existingCompany.Name, existingCompany.Uen, true)
        };

        _sessionStore?.SetSession(user.Id, user.Email, user.Role.ToString(),
            existingCompany.Id, existingCompany.Name);

        var dto = MapToDto(user);
        return Result.Success(new AuthResultDto(true, null, dto, companies));
    }

    public async Task<Result> ChangePinAsync(int userId, string currentPin, string newPin)
    {
        // FindAsync looks the user up by primary key.
        var user = await _context.Users.FindAsync(userId);
        if (user is null)
            return Result.Failure("User not found.");

        if (!BCrypt.Net.BCrypt.Verify(currentPin, user.PinHash))
            return Result.Failure("Current PIN is incorrect.");

        // The new PIN's length is checked only after the current PIN verifies, so a wrong current
        // PIN is reported first.
        if (newPin.Length < 4 || newPin.Length > 8)
            return Result.Failure("PIN must be 4-8 digits.");

        user.PinHash = BCrypt.Net.BCrypt.HashPassword(newPin);
        await _context.SaveChangesAsync();

        return Result.Success();
    }

    /// <summary>
    /// Built from CurrentUserService alone, with no database read; phone and full name come back as
    /// empty strings and IsActive as true. Enum.Parse relies on Role holding a UserRole name, as
    /// SetCurrentUser writes it.
    /// </summary>
    public Task<UserDto?> GetCurrentUserAsync()
    {
        if (!_currentUserService.IsAuthenticated)
            return Task.FromResult<UserDto?>(null);

        var user = new UserDto(
            _currentUserService.UserId!.Value,
            _currentUserService.Email!,
            "",
            "",
            Enum.Parse<UserRole>(_currentUserService.Role!),
            true
        );

        return Task.FromResult<UserDto?>(user);
    }

    public Task LogoutAsync()
    {
        // With UserId null, the company methods below return their not-authenticated result.
        _currentUserService.UserId = null;
        _currentUserService.Email = null;
        _currentUserService.Role = null;
        _currentUserService.CompanyId = null;
        _currentUserService.CompanyName = null;
        _sessionStore?.Clear();

        return Task.CompletedTask;
    }

    public async Task<Result> SwitchCompanyAsync(int companyId)
    {
        if (_currentUserService.UserId is null)
            return Result.Failure("Not authenticated.");

        // c.IsActive keeps deactivated companies out of switching, and the Any subquery matches
        // only companies linked to the current user, so an unlinked id gives Company not found.
        var company = await _context.Companies
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.Id == companyId && c.IsActive
                && _context.UserCompanies.Any(uc => uc.CompanyId == c.Id && uc.UserId == _currentUserService.UserId));

        if (company is null)
            return Result.Failure("Company not found.");

        _currentUserService.CompanyId = company.Id;
        _currentUserService.CompanyName = company.Name;
        // Only the company part of the session is updated; the user fields stay as they were.
        _sessionStore?.SetCompany(company.Id, company.Name);

        return Result.Success();
    }

    public async Task<IReadOnlyList<CompanyDto>> GetUserCompaniesAsync()
    {
        if (_currentUserService.UserId is null)
            return Array.Empty<CompanyDto>();

        // Show the active companies the user is linked to
        var companies = await _context.Companies
            .IgnoreQueryFilters()
            .Where(c => c.IsActive && _context.UserCompanies.Any(uc => uc.CompanyId == c.Id && uc.UserId == _currentUserService.UserId))
            .ToListAsync();

        var defaultCompanyId = _currentUserService.CompanyId;
        // IsDefault in each DTO marks the currently selected company, not the stored
        // UserCompany.IsDefault flag.
        return companies.Select(c => new CompanyDto(
            c.Id, c.Name, c.Uen, c.Id == defaultCompanyId
        )).ToList();
    }

    public async Task<Result<CompanyDto>> CreateCompanyAsync(string name, string? uen)
    {
        if (_currentUserService.UserId is null)
            return Result.Failure<CompanyDto>("Not authenticated.");

        if (string.IsNullOrWhiteSpace(name))
            return Result.Failure<CompanyDto>("Company name is required.");

        // Name and UEN are trimmed; a null UEN stays null.
        var company = new Company { Name = name.Trim(), Uen = uen?.Trim() };
        _context.Companies.Add(company);
        // Saved first so company.Id exists for the link below.
        await _context.SaveChangesAsync();

        // Link user to new company (not default — switch manually)
        _context.UserCompanies.Add(new UserCompany
        {
            UserId = _currentUserService.UserId.Value,
            CompanyId = company.Id,
            IsDefault = false
        });
        await _context.SaveChangesAsync();

        return Result.Success(new CompanyDto(company.Id, company.Name, company.Uen, false));
    }

    public async Task<Result> DeactivateCompanyAsync(int companyId)
    {
        if (_currentUserService.UserId is null)
            return Result.Failure("Not authenticated.");

        // The currently selected company cannot be deactivated; the caller must switch to another
        // one first.
        if (_currentUserService.CompanyId == companyId)
            return Result.Failure("Switch to another company before deactivating this one.");

        // Unlike SwitchCompanyAsync, this lookup has no IsActive condition, so an already inactive
        // company is found and set inactive again.
        var company = await _context.Companies
            .IgnoreQueryFilters()
            .FirstOrDefaultAsync(c => c.Id == companyId
                && _context.UserCompanies.Any(uc => uc.CompanyId == c.Id && uc.UserId == _currentUserService.UserId));

        if (company is null)
            return Result.Failure("Company not found.");

        // The row and its user links remain; the listing and switching queries skip it through
        // their IsActive conditions.
        company.IsActive = false;
        await _context.SaveChangesAsync();

        return Result.Success();
    }

    /// <summary>
    /// Sets the identity fields only; callers assign the company fields separately.
    /// </summary>
    private void SetCurrentUser(User user)
    {
        _currentUserService.UserId = user.Id;
        _currentUserService.Email = user.Email;
        _currentUserService.Role = user.Role.ToString();
    }

    /// <summary>
    /// Maps the stored user, including phone and full name, unlike GetCurrentUserAsync.
    /// </summary>
    private static UserDto MapToDto(User user)
    {
        return new UserDto(
            user.Id,
            user.Email,
            user.PhoneNumber,
            user.FullName,
            user.Role,
            user.IsActive
        );
    }
}
