/*
 * Commits pending changes through SaveChangesAsync, which returns an int, and is disposable.
 */
namespace HRPayroll.Application.Common.Interfaces;

public interface IUnitOfWork : IDisposable
{
    Task<int> SaveChangesAsync(CancellationToken ct = default);
}
