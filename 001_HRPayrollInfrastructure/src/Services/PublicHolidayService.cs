/*
 * Stores and queries public holiday records through a repository, and counts weekdays in a date
 * range that are not stored holidays. Seeding adds entries from SgPublicHolidays.GetHolidays for a
 * year, skipping dates already stored, then commits once through the unit of work. The working-day
 * count only sees stored holidays, so a year must be seeded before its counts account for them.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Shared.Constants;

namespace HRPayroll.Infrastructure.Services;

public class PublicHolidayService : IPublicHolidayService
{
    private readonly IRepository<PublicHoliday> _repository;
    private readonly IUnitOfWork _unitOfWork;

    public PublicHolidayService(IRepository<PublicHoliday> repository, IUnitOfWork unitOfWork)
    {
        _repository = repository;
        _unitOfWork = unitOfWork;
    }

    public async Task<IReadOnlyList<PublicHoliday>> GetHolidaysForYearAsync(int year, CancellationToken ct = default)
    {
        var holidays = await _repository.FindAsync(h => h.Year == year, ct);
        return holidays.OrderBy(h => h.Date).ToList();
    }

    public async Task<bool> IsPublicHolidayAsync(DateTime date, CancellationToken ct = default)
    {
        // Only the date parts are compared, so a time of day on either value does not affect the
        // match.
        return await _repository.AnyAsync(h => h.Date.Date == date.Date, ct);
    }

    public async Task<int> CountWorkingDaysAsync(DateTime startDate, DateTime endDate, CancellationToken ct = default)
    {
        var holidays = await _repository.FindAsync(h => h.Date >= startDate.Date && h.Date <= endDate.Date, ct);
        var holidayDates = new HashSet<DateTime>(holidays.Select(h => h.Date.Date));

        int workingDays = 0;
        // Both ends are inclusive: Monday to Friday of a week with no stored holidays gives 5, and
        // an end date before the start date gives 0.
        for (var day = startDate.Date; day <= endDate.Date; day = day.AddDays(1))
        {
            if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday && !holidayDates.Contains(day))
            {
                workingDays++;
            }
        }

        return workingDays;
    }

    public async Task SeedHolidaysForYearAsync(int year, CancellationToken ct = default)
    {
        var existingHolidays = await _repository.FindAsync(h => h.Year == year, ct);
        var existingDates = new HashSet<DateTime>(existingHolidays.Select(h => h.Date.Date));

        var knownHolidays = SgPublicHolidays.GetHolidays(year);
        foreach (var (name, date) in knownHolidays)
        {
            // Existing entries are matched by date alone, so rerunning the seed for a year adds
            // nothing already stored, whatever its name.
            if (!existingDates.Contains(date.Date))
            {
                await _repository.AddAsync(new PublicHoliday
                {
                    Name = name,
                    Date = date,
                    Year = year,
                    IsRecurring = false,
                    Remarks = null
                }, ct);
            }
        }

        // One save commits all added holidays together, and it runs even when nothing was added.
        await _unitOfWork.SaveChangesAsync(ct);
    }
}
