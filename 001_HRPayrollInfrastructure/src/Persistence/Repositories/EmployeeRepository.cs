/*
 * Employee lookups that add queries to the generic repository, filtering on code, Nric, department
 * or the active flag and loading related data. They also produce the next employee code for the
 * current user's company, reading existing codes and, when needed, probing for a free one.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace HRPayroll.Infrastructure.Persistence.Repositories;

public class EmployeeRepository : BaseRepository<Employee>, IEmployeeRepository
{
    private readonly ICurrentUserService _currentUser;

    public EmployeeRepository(HRPayrollDbContext context, ICurrentUserService currentUser) : base(context)
    {
        _currentUser = currentUser;
    }

    public async Task<Employee?> GetByCodeAsync(string employeeCode, CancellationToken ct = default)
        => await _dbSet.FirstOrDefaultAsync(e => e.EmployeeCode == employeeCode, ct);

    public async Task<Employee?> GetByNricAsync(string nric, CancellationToken ct = default)
        => await _dbSet.FirstOrDefaultAsync(e => e.Nric == nric, ct);

    /// <summary>
    /// Only salary components whose EffectiveTo is unset or not before today are loaded, so ended
    /// components are absent from each returned employee's collection.
    /// </summary>
    public async Task<IReadOnlyList<Employee>> GetActiveEmployeesAsync(CancellationToken ct = default)
        => await _dbSet.Where(e => e.IsActive)
            .Include(e => e.Department)
            .Include(e => e.SalaryComponents.Where(s => s.EffectiveTo == null || s.EffectiveTo >= DateTime.Today))
            .OrderBy(e => e.EmployeeCode)
            .ToListAsync(ct);

    public async Task<IReadOnlyList<Employee>> GetByDepartmentAsync(int departmentId, CancellationToken ct = default)
        => await _dbSet.Where(e => e.DepartmentId == departmentId && e.IsActive)
            .Include(e => e.Department)
            .OrderBy(e => e.FullName)
            .ToListAsync(ct);

    public async Task<Employee?> GetWithDetailsAsync(int id, CancellationToken ct = default)
        => await _dbSet
            .Include(e => e.Department)
            .Include(e => e.SalaryComponents.Where(s => s.EffectiveTo == null || s.EffectiveTo >= DateTime.Today))
            .Include(e => e.Documents.Where(d => d.IsActive))
            .Include(e => e.LeaveEntitlements)
            .FirstOrDefaultAsync(e => e.Id == id, ct);

    public async Task<string> GenerateNextEmployeeCodeAsync(CancellationToken ct = default)
    {
        // With no current company, GetValueOrDefault gives 0, and the search runs against
        // CompanyId 0.
        var companyId = _currentUser.CompanyId.GetValueOrDefault();
        // IgnoreQueryFilters lets codes held by rows that any global filter would hide still
        // count, so the company is restricted by hand.
        var lastCode = await _context.Employees
            .IgnoreQueryFilters()
            .Where(e => e.CompanyId == companyId)
            .OrderByDescending(e => e.EmployeeCode.Length)
            .ThenByDescending(e => e.EmployeeCode)
            .Select(e => e.EmployeeCode)
            .FirstOrDefaultAsync(ct);

        // Longer codes sort first, then text order within a length, so EMP1000 comes above EMP999.
        if (lastCode == null) return "EMP001";
        // Replace strips every "EMP" and D3 pads to three digits: EMP042 gives 42 and returns
        // EMP043, while EMP999 returns EMP1000.
        if (int.TryParse(lastCode.Replace("EMP", ""), out int num))
            return $"EMP{(num + 1):D3}";

        // Fallback for a code that is not EMP plus digits: the per-company count plus one is used,
        // counting on past any code that already exists.
        var count = await _context.Employees.IgnoreQueryFilters().Where(e => e.CompanyId == companyId).CountAsync(ct);
        // Example: with 5 rows and EMP006 taken, count moves to 6, EMP007 is free, and it is
        // returned.
        while (await _context.Employees.IgnoreQueryFilters().AnyAsync(e => e.CompanyId == companyId && e.EmployeeCode == $"EMP{count + 1:D3}", ct))
            count++;
        return $"EMP{count + 1:D3}";
    }
}
