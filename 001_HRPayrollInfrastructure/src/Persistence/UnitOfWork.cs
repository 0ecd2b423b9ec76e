using HRPayroll.Application.Common.Interfaces;

namespace HRPayroll.Infrastructure.Persistence;

/// <summary>
/// Commits what the repositories of the same scope have tracked on the shared context.
/// </summary>
public class UnitOfWork : IUnitOfWork
{
    private readonly HRPayrollDbContext _context;

    public UnitOfWork(HRPayrollDbContext context)
    {
        _context = context;
    }

    public Task<int> SaveChangesAsync(CancellationToken ct = default) => _context.SaveChangesAsync(ct);

    /// <summary>
    /// The context belongs to the DI scope, which disposes it.
    /// </summary>
    public void Dispose() { }
}
