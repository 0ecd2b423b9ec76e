/*
 * Names the four kinds of employment: full-time, part-time, contract, casual.
 */
namespace HRPayroll.Domain.Enums;

public enum EmploymentType
{
    FullTime,
    PartTime,
    Contract,
    Casual
}
