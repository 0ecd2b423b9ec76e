/*
 * Names the pay currencies by ISO code, with Other for the rest.
 */
namespace HRPayroll.Domain.Enums;

public enum PayCurrency
{
    SGD, USD, EUR, GBP, MYR, IDR, PHP, INR, CNY, JPY, AUD, THB, VND, Other
}
