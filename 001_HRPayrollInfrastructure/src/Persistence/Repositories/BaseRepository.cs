/*
 * Generic data access over one entity set of the shared context, meant to be subclassed. Reads run
 * as queries through the set. Add, update and delete only stage changes in the context's change
 * tracker, and nothing here saves them. Subclasses reuse the protected context and set for their
 * own queries.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace HRPayroll.Infrastructure.Persistence.Repositories;

public class BaseRepository<T> : IRepository<T> where T : class, IEntity
{
    protected readonly HRPayrollDbContext _context;
    protected readonly DbSet<T> _dbSet;

    public BaseRepository(HRPayrollDbContext context)
    {
        _context = context;
        _dbSet = context.Set<T>();
    }

    /// <summary>
    /// FindAsync first looks among entities the context already tracks and queries the database
    /// only on a miss. It takes a single int key and yields null when no row matches.
    /// </summary>
    public virtual async Task<T?> GetByIdAsync(int id, CancellationToken ct = default)
        => await _dbSet.FindAsync([id], ct);

    public virtual async Task<IReadOnlyList<T>> GetAllAsync(CancellationToken ct = default)
        => await _dbSet.ToListAsync(ct);

    public virtual async Task<IReadOnlyList<T>> FindAsync(Expression<Func<T, bool>> predicate, CancellationToken ct = default)
        => await _dbSet.Where(predicate).ToListAsync(ct);

    public virtual async Task<T> AddAsync(T entity, CancellationToken ct = default)
    {
        await _dbSet.AddAsync(entity, ct);
        return entity;
    }

    public virtual Task UpdateAsync(T entity, CancellationToken ct = default)
    {
        _dbSet.Update(entity);
        return Task.CompletedTask;
    }

    public virtual Task DeleteAsync(T entity, CancellationToken ct = default)
    {
        _dbSet.Remove(entity);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A null predicate counts every row that the set's query returns.
    /// </summary>
    public virtual async Task<int> CountAsync(Expression<Func<T, bool>>? predicate = null, CancellationToken ct = default)
        => predicate == null
            ? await _dbSet.CountAsync(ct)
            : await _dbSet.CountAsync(predicate, ct);

    public virtual async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate, CancellationToken ct = default)
        => await _dbSet.AnyAsync(predicate, ct);
}
