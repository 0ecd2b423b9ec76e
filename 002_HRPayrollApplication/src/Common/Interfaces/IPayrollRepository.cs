/*
 * Extends the generic repository for payroll runs with a lookup by year and month, loads of a run
 * with its entries or an entry with its lines, and one employee's entries for a year. It also
 * gives per-employee year-to-date sums. The six YTD queries share one shape: each takes an
 * employee, a year and an upToMonth bound, and returns a decimal total. The totals cover ordinary
 * wage, additional wage, gross pay, employee CPF, employer CPF and net pay.
 */
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.Common.Interfaces;

public interface IPayrollRepository : IRepository<PayrollRun>
{
    Task<PayrollRun?> GetByPeriodAsync(int year, int month, CancellationToken ct = default);
    Task<PayrollRun?> GetWithEntriesAsync(int id, CancellationToken ct = default);
    Task<IReadOnlyList<PayrollEntry>> GetEntriesByEmployeeAsync(int employeeId, int year, CancellationToken ct = default);
    Task<PayrollEntry?> GetEntryWithLinesAsync(int entryId, CancellationToken ct = default);
    Task<decimal> GetYtdOrdinaryWageAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
    Task<decimal> GetYtdAdditionalWageAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
    Task<decimal> GetYtdGrossPayAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
    Task<decimal> GetYtdEmployeeCpfAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
    Task<decimal> GetYtdEmployerCpfAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
    Task<decimal> GetYtdNetPayAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default);
}
