/*
 * Puts the clock behind an injectable dependency, so callers read UtcNow and Today through it
 * instead of from the system directly.
 */
namespace HRPayroll.Application.Common.Interfaces;

public interface IDateTimeProvider
{
    DateTime UtcNow { get; }
    DateTime Today { get; }
}
