namespace HRPayroll.Application.DTOs;

/// <summary>
/// Contributions in dollars and the rates in percent that produced them.
/// </summary>
public record CpfCalculationResultDto(
    decimal EmployeeContribution,
    decimal EmployerContribution,
    decimal TotalContribution,
    decimal CappedOrdinaryWage,
    decimal CappedAdditionalWage,
    decimal EmployeeRate,
    decimal EmployerRate)
{
    public static CpfCalculationResultDto Zero { get; } = new(0m, 0m, 0m, 0m, 0m, 0m, 0m);
}
