/*
 * Computes CPF contributions for one month's ordinary and additional wages, using age,
 * nationality, PR status and year-to-date wages. It also exposes the ordinary and annual wage
 * ceilings.
 */
using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.Services;

public interface ICpfCalculationService
{
    CpfCalculationResultDto Calculate(
        decimal ordinaryWage,
        decimal additionalWage,
        int employeeAge,
        Nationality nationality,
        PrStatus? prStatus,
        decimal ytdOrdinaryWage,
        decimal ytdAdditionalWage);

    decimal GetOrdinaryWageCeiling();
    decimal GetAnnualWageCeiling();
}
