/*
 * Extends the generic repository with employee-specific reads. Employees can be found by code,
 * NRIC or department, or filtered to active ones. The interface also loads one employee with
 * details and produces the next employee code as a string.
 */
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.Common.Interfaces;

public interface IEmployeeRepository : IRepository<Employee>
{
    /// <summary>
    /// The nullable return type lets an implementation signal that no employee has this code.
    /// </summary>
    Task<Employee?> GetByCodeAsync(string employeeCode, CancellationToken ct = default);
    Task<Employee?> GetByNricAsync(string nric, CancellationToken ct = default);
    Task<IReadOnlyList<Employee>> GetActiveEmployeesAsync(CancellationToken ct = default);
    Task<IReadOnlyList<Employee>> GetByDepartmentAsync(int departmentId, CancellationToken ct = default);
    Task<Employee?> GetWithDetailsAsync(int id, CancellationToken ct = default);
    Task<string> GenerateNextEmployeeCodeAsync(CancellationToken ct = default);
}
