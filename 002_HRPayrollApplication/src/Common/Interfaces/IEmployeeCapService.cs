/*
 * Answers whether count more employees can be added, returning that verdict together with the
 * current and maximum counts.
 */
namespace HRPayroll.Application.Common.Interfaces;

public interface IEmployeeCapService
{
    Task<(bool canAdd, int current, int max)> CanAddEmployeesAsync(int count = 1, CancellationToken ct = default);
}
