/*
 * Computes a levy as 0.25% of gross monthly pay, rounded, then held between 2 and 11.25;
 * non-positive pay owes nothing.
 */
using HRPayroll.Shared.Helpers;

namespace HRPayroll.Application.Services;

public class SdlCalculationService : ISdlCalculationService
{
    public decimal Calculate(decimal grossMonthlyRemuneration)
    {
        if (grossMonthlyRemuneration <= 0) return 0m;

        // 0.25% of gross, min $2, max $11.25
        var sdl = grossMonthlyRemuneration * 0.25m / 100m;
        return Math.Min(Math.Max(SgRoundingHelper.RoundSdl(sdl), 2m), 11.25m);
    }
}
