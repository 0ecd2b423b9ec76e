/*
 * Computes the SDL amount from one month's gross remuneration.
 */
namespace HRPayroll.Application.Services;

public interface ISdlCalculationService
{
    decimal Calculate(decimal grossMonthlyRemuneration);
}
