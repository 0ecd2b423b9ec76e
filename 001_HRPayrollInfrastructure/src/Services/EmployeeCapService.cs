/*
 * Checks whether adding a number of employees keeps the active count within the licence's maximum.
 */
using HRPayroll.Application.Common.Interfaces;
using Quaverix.UpdateClient;

namespace HRPayroll.Infrastructure.Services;

/// <summary>
/// The licence sets how many active employees the current company may have.
/// </summary>
public class EmployeeCapService : IEmployeeCapService
{
    private readonly IEmployeeRepository _employeeRepo;
    private readonly ILicenseService _licenseService;

    public EmployeeCapService(IEmployeeRepository employeeRepo, ILicenseService licenseService)
    {
        _employeeRepo = employeeRepo;
        _licenseService = licenseService;
    }

    public async Task<(bool canAdd, int current, int max)> CanAddEmployeesAsync(int count = 1, CancellationToken ct = default)
    {
        var current = await _employeeRepo.CountAsync(e => e.IsActive, ct);
        var max = (await _licenseService.ValidateAsync(ct)).MaxEmployees;
        // The test is inclusive: with 45 active and a maximum of 50, a count of 5 gives 50 <= 50
        // and is allowed, while a count of 6 is refused.
        return (current + count <= max, current, max);
    }
}
