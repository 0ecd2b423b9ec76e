/*
 * Looks up public holidays by year or by date, seeds one year's holidays, and counts the working
 * days between two dates.
 */
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.Services;

public interface IPublicHolidayService
{
    Task<IReadOnlyList<PublicHoliday>> GetHolidaysForYearAsync(int year, CancellationToken ct = default);
    Task<bool> IsPublicHolidayAsync(DateTime date, CancellationToken ct = default);
    Task<int> CountWorkingDaysAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default);
    Task SeedHolidaysForYearAsync(int year, CancellationToken ct = default);
}
