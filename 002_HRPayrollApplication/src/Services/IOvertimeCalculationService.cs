/*
 * Turns a monthly basic salary and a number of overtime hours into an OvertimeResult; the
 * multiplier defaults to 1.5.
 */
namespace HRPayroll.Application.Services;

public interface IOvertimeCalculationService
{
    OvertimeResult Calculate(decimal monthlyBasicSalary, decimal overtimeHours, decimal multiplier = 1.5m);
    decimal CalculateHourlyBasicRate(decimal monthlyBasicSalary);
}
