/*
 * Defines asynchronous persistence for any class that implements IEntity: lookup by integer id,
 * listing all entities, filtering by expression, counting, existence checks, and add, update and
 * delete.
 */
using System.Linq.Expressions;
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Application.Common.Interfaces;

public interface IRepository<T> where T : class, IEntity
{
    Task<T?> GetByIdAsync(int id, CancellationToken ct = default);
    Task<IReadOnlyList<T>> GetAllAsync(CancellationToken ct = default);
    /// <summary>
    /// Predicates are expression trees rather than compiled delegates, so a query provider can
    /// translate them instead of evaluating them in memory.
    /// </summary>
    Task<IReadOnlyList<T>> FindAsync(Expression<Func<T, bool>> predicate, CancellationToken ct = default);
    /// <summary>
    /// AddAsync hands the entity back, so callers can keep working with the returned instance after
    /// adding it.
    /// </summary>
    Task<T> AddAsync(T entity, CancellationToken ct = default);
    Task UpdateAsync(T entity, CancellationToken ct = default);
    Task DeleteAsync(T entity, CancellationToken ct = default);
    Task<int> CountAsync(Expression<Func<T, bool>>? predicate = null, CancellationToken ct = default);
    Task<bool> AnyAsync(Expression<Func<T, bool>> predicate, CancellationToken ct = default);
}
