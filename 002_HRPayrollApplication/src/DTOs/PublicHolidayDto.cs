/*
 * Immutable positional record describing one public holiday; Remarks may be null.
 */
namespace HRPayroll.Application.DTOs;

public record PublicHolidayDto(
    int Id,
    string Name,
    DateTime Date,
    int Year,
    bool IsRecurring,
    string? Remarks
);
