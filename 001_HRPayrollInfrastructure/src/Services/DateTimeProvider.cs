/*
 * Supplies the system clock's current UTC time and local date.
 */
using HRPayroll.Application.Common.Interfaces;

namespace HRPayroll.Infrastructure.Services;

public class DateTimeProvider : IDateTimeProvider
{
    public DateTime UtcNow => DateTime.UtcNow;
    public DateTime Today => DateTime.Today;
}
