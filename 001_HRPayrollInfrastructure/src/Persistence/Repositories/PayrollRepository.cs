/*
 * Reads payroll runs and their per-employee entries through Entity Framework Core, loading related
 * entries, lines, employees and departments eagerly so callers get complete graphs in one query. A
 * second group of methods returns year-to-date totals for one employee by summing an entry column
 * across the earlier months of a year, leaving out cancelled runs.
 */
using Microsoft.EntityFrameworkCore;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Infrastructure.Persistence.Repositories;

public class PayrollRepository : BaseRepository<PayrollRun>, IPayrollRepository
{
    public PayrollRepository(HRPayrollDbContext context) : base(context) { }

    /// <summary>
    /// Loads the run for one year and month with entries and their lines but not employees; unlike
    /// the year-to-date sums it does not filter on status.
    /// </summary>
    public async Task<PayrollRun?> GetByPeriodAsync(int year, int month, CancellationToken ct = default) =>
        await _dbSet.Include(p => p.Entries)
            .ThenInclude(e => e.Lines)
            .FirstOrDefaultAsync(p => p.PayrollPeriodYear == year && p.PayrollPeriodMonth == month, ct);

    /// <summary>
    /// Entries is included twice because each ThenInclude chain follows one path: the first reaches
    /// Employee and Department, the second reaches Lines.
    /// </summary>
    public async Task<PayrollRun?> GetWithEntriesAsync(int id, CancellationToken ct = default) =>
        await _dbSet
            .Include(p => p.Entries)
                .ThenInclude(e => e.Employee)
                    .ThenInclude(emp => emp.Department)
            .Include(p => p.Entries)
                .ThenInclude(e => e.Lines)
            .FirstOrDefaultAsync(p => p.Id == id, ct);

    /// <summary>
    /// Returns entries from every run in the year, cancelled ones included, ordered by month so
    /// January comes first.
    /// </summary>
    public async Task<IReadOnlyList<PayrollEntry>> GetEntriesByEmployeeAsync(int employeeId, int year, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Include(e => e.PayrollRun)
            .Include(e => e.Lines)
            .Where(e => e.EmployeeId == employeeId && e.PayrollRun.PayrollPeriodYear == year)
            .OrderBy(e => e.PayrollRun.PayrollPeriodMonth)
            .ToListAsync(ct);

    /// <summary>
    /// The filtered include orders each entry's lines by SortOrder, so callers get lines in display
    /// order without sorting them again.
    /// </summary>
    public async Task<PayrollEntry?> GetEntryWithLinesAsync(int entryId, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Include(e => e.Lines.OrderBy(l => l.SortOrder))
            .Include(e => e.Employee)
            .Include(e => e.PayrollRun)
            .FirstOrDefaultAsync(e => e.Id == entryId, ct);

    /// <summary>
    /// The strict less-than means the month itself is left out: with upToMonth 4, only January to
    /// March are summed. With no matching entries the sum is zero.
    /// </summary>
    public async Task<decimal> GetYtdOrdinaryWageAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.OrdinaryWage, ct);

    /// <summary>
    /// Same filter as the ordinary wage total, applied to the AdditionalWage column.
    /// </summary>
    public async Task<decimal> GetYtdAdditionalWageAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.AdditionalWage, ct);

    /// <summary>
    /// Same earlier-month, non-cancelled filter, applied to GrossPay.
    /// </summary>
    public async Task<decimal> GetYtdGrossPayAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.GrossPay, ct);

    /// <summary>
    /// Same filter again, applied to the employee's CPF deduction.
    /// </summary>
    public async Task<decimal> GetYtdEmployeeCpfAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.EmployeeCpf, ct);

    /// <summary>
    /// Same filter again, applied to the employer's CPF contribution.
    /// </summary>
    public async Task<decimal> GetYtdEmployerCpfAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.EmployerCpf, ct);

    /// <summary>
    /// Same filter again, applied to NetPay; upToMonth 1 sums no months and yields zero.
    /// </summary>
    public async Task<decimal> GetYtdNetPayAsync(int employeeId, int year, int upToMonth, CancellationToken ct = default) =>
        await _context.PayrollEntries
            .Where(e => e.EmployeeId == employeeId
                && e.PayrollRun.PayrollPeriodYear == year
                && e.PayrollRun.PayrollPeriodMonth < upToMonth
                && e.PayrollRun.Status != PayrollStatus.Cancelled)
            .SumAsync(e => e.NetPay, ct);
}
