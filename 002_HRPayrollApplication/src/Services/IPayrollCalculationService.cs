/*
 * Calculates the payroll for a year and month, and finalizes a payroll run by its id; both
 * operations return Result.
 */
using HRPayroll.Application.Common.Models;

namespace HRPayroll.Application.Services;

public interface IPayrollCalculationService
{
    Task<Result> CalculatePayrollAsync(int year, int month, CancellationToken ct = default);
    Task<Result> FinalizePayrollAsync(int payrollRunId, CancellationToken ct = default);
}
