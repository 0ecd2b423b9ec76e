/*
 * Immutable record with value equality, holding overtime rates, hours and total amount.
 */
namespace HRPayroll.Application.Services
{
    public record OvertimeResult(
        decimal HourlyBasicRate,
        decimal OvertimeRate,
        decimal TotalOvertimeAmount,
        decimal OvertimeHours);
}
