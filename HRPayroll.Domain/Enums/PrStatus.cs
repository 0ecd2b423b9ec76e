/*
 * Names the three PrStatus stages: Year1, Year2 and Year3Plus.
 */
namespace HRPayroll.Domain.Enums;

public enum PrStatus
{
    Year1,
    Year2,
    Year3Plus
}
