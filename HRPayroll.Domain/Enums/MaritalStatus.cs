/*
 * Names the four marital states: single, married, divorced or widowed.
 */
namespace HRPayroll.Domain.Enums;

public enum MaritalStatus
{
    Single,
    Married,
    Divorced,
    Widowed
}
