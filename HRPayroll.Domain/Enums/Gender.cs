/*
 * Names the two gender values a record can hold.
 */
namespace HRPayroll.Domain.Enums;

public enum Gender
{
    Male,
    Female
}
