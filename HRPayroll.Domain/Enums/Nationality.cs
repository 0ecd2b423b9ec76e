/*
 * Names the three residency classes: citizen, permanent resident and foreigner.
 */
namespace HRPayroll.Domain.Enums;

public enum Nationality
{
    Citizen,
    PermanentResident,
    Foreigner
}
