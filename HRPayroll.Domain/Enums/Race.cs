/*
 * Names the race groups, with Others for any group not listed.
 */
namespace HRPayroll.Domain.Enums;

public enum Race
{
    Chinese,
    Malay,
    Indian,
    Eurasian,
    Others
}
