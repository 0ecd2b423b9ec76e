/*
 * Checks the payroll calculators' exact results for fixed inputs, with each test resolving its
 * service from a provider built once from AddApplication. The CPF test covers the wage ceilings,
 * the low-wage bands, the age bands, rounding and residency. The other tests cover the SDL floor
 * and cap, the choice and bands of self-help groups, overtime pay and leave entitlements. All
 * expected values are exact decimals, so any change in rounding or in a rate table shows up as a
 * failure here.
 */
using HRPayroll.Application;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Application;

/// <summary>
/// Jobs 1-5: the calculators as AddApplication registers them.
/// </summary>
public class CalculationTests
{
    /// <summary>
    /// Every call to Get opens a new scope, so scoped services are resolved fresh for each call
    /// rather than shared between tests.
    /// </summary>
    private static readonly IServiceProvider Services = new ServiceCollection().AddApplication().BuildServiceProvider();
    private static T Get<T>() where T : notnull => Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    [Fact]
    public void Cpf_citizen_under_55_pays_full_rates()
    {
        // A wage of 5,000 at 20% for the employee and 17% for the employer gives 1,000 and 850, a
        // total of 1,850.
        var r = Get<ICpfCalculationService>().Calculate(5000m, 0m, 30, Nationality.Citizen, null, 0m, 0m);
        Assert.Equal((1000m, 850m, 1850m), (r.EmployeeContribution, r.EmployerContribution, r.TotalContribution));
    }

    [Fact]
    public void Cpf_ceilings_bands_and_residency()
    {
        var cpf = Get<ICpfCalculationService>();
        // The comment's example: the annual ceiling is used up, so the additional wage counts as 0.
        var capped = cpf.Calculate(9000m, 10000m, 30, Nationality.Citizen, null, 95000m, 0m);
        // The ordinary wage of 9,000 is cut to 7,400, the ordinary wage ceiling these tests
        // expect.
        Assert.Equal((7400m, 0m), (capped.CappedOrdinaryWage, capped.CappedAdditionalWage));
        // A second bonus only gets what the earlier additional wage left of the annual ceiling.
        Assert.Equal(2000m, cpf.Calculate(5000m, 10000m, 30, Nationality.Citizen, null, 90000m, 5000m).CappedAdditionalWage);

        // A wage of 50 lies below the lowest band and gives no contribution at all.
        Assert.Equal(0m, cpf.Calculate(50m, 0m, 30, Nationality.Citizen, null, 0, 0).TotalContribution);
        var upTo500 = cpf.Calculate(400m, 0m, 30, Nationality.Citizen, null, 0, 0);
        // At 400 only the employer pays: 17% of 400 is 68.
        Assert.Equal((0m, 68m), (upTo500.EmployeeContribution, upTo500.EmployerContribution));
        var upTo750 = cpf.Calculate(600m, 0m, 30, Nationality.Citizen, null, 0, 0);
        // At 600 the employer pays 17%, which is 102. The employee pays 60% of the 100 above 500,
        // which is 60, three times the 20% rate.
        Assert.Equal((60m, 102m), (upTo750.EmployeeContribution, upTo750.EmployerContribution));
        // The employee share phases in at three times its own rate: 5% for a first-year PR.
        var pr1UpTo750 = cpf.Calculate(600m, 0m, 30, Nationality.PermanentResident, PrStatus.Year1, 0, 0);
        // The first-year PR employee pays 3 × 5% = 15% of 100, which is 15, and the employer pays
        // 4% of 600, which is 24.
        Assert.Equal((15m, 24m), (pr1UpTo750.EmployeeContribution, pr1UpTo750.EmployerContribution));

        // The combined total is rounded to the dollar and the employer share takes the difference.
        var rounded = cpf.Calculate(1234.56m, 0m, 30, Nationality.Citizen, null, 0, 0);
        // 1,234.56 × 37% is 456.79, rounded to 457. The employee's 20% is 246.912, which becomes
        // 246.91, and 457 − 246.91 = 210.09 goes to the employer.
        Assert.Equal((246.91m, 210.09m, 457m), (rounded.EmployeeContribution, rounded.EmployerContribution, rounded.TotalContribution));

        // At age 55 the employee rate is still 20%, and at 56 it falls to 18%.
        Assert.Equal(20m, cpf.Calculate(5000m, 0, 55, Nationality.Citizen, null, 0, 0).EmployeeRate);
        Assert.Equal(18m, cpf.Calculate(5000m, 0, 56, Nationality.Citizen, null, 0, 0).EmployeeRate);
        // A foreigner contributes nothing at this wage.
        Assert.Equal(0m, cpf.Calculate(5000m, 0, 30, Nationality.Foreigner, null, 0, 0).TotalContribution);
        var pr1 = cpf.Calculate(5000m, 0, 30, Nationality.PermanentResident, PrStatus.Year1, 0, 0);
        // A first-year PR at 5,000 pays 5% (250) and the employer 4% (200); by year three the
        // employee rate is the full 20%.
        Assert.Equal((250m, 200m), (pr1.EmployeeContribution, pr1.EmployerContribution));
        Assert.Equal(20m, cpf.Calculate(5000m, 0, 30, Nationality.PermanentResident, PrStatus.Year3Plus, 0, 0).EmployeeRate);
    }

    [Fact]
    public void Sdl_is_a_quarter_percent_between_floor_and_cap()
    {
        var sdl = Get<ISdlCalculationService>();
        // 0.25% of 3,000 is 7.50. 500 gives 1.25, which is raised to the floor of 2, and 10,000
        // gives 25, which is held at the cap of 11.25. A zero wage pays nothing, so the floor does
        // not apply there.
        Assert.Equal(7.50m, sdl.Calculate(3000m));
        Assert.Equal(2m, sdl.Calculate(500m));
        Assert.Equal(11.25m, sdl.Calculate(10000m));
        Assert.Equal(0m, sdl.Calculate(0m));
    }

    [Fact]
    public void Self_help_group_follows_race_and_wage_band()
    {
        var shg = Get<ISelfHelpGroupService>();
        Assert.Equal(SelfHelpGroup.CDAC, shg.DetermineGroup(Race.Chinese));
        Assert.Equal(SelfHelpGroup.MBMF, shg.DetermineGroup(Race.Malay));
        Assert.Equal(SelfHelpGroup.None, shg.DetermineGroup(Race.Others));
        // The bands switch at 1,000: exactly 1,000 gives CDAC 0.50, one cent more gives SINDA
        // 3.00, and MBMF pays nothing at 1,000.
        Assert.Equal(0.50m, shg.Calculate(SelfHelpGroup.CDAC, 1000m));
        Assert.Equal(3.00m, shg.Calculate(SelfHelpGroup.SINDA, 1000.01m));
        Assert.Equal(0m, shg.Calculate(SelfHelpGroup.MBMF, 1000m));
        Assert.Equal(2.00m, shg.Calculate(SelfHelpGroup.ECF, 9000m));
        Assert.Equal(0m, shg.Calculate(SelfHelpGroup.None, 9000m));
    }

    [Fact]
    public void Overtime_is_paid_at_the_rounded_rate()
    {
        var ot = Get<IOvertimeCalculationService>();
        Assert.Equal(15.73m, ot.CalculateHourlyBasicRate(3000m));
        var r = ot.Calculate(3000m, 10m);
        // The rate is 1.5 × 15.73 = 23.595, rounded to 23.60 before it is multiplied, so 10 hours
        // pay 236.00 rather than 235.95.
        Assert.Equal((23.60m, 236.00m, 10m), (r.OvertimeRate, r.TotalOvertimeAmount, r.OvertimeHours));
        Assert.Equal(0m, ot.Calculate(3000m, 0m).TotalOvertimeAmount);
    }

    [Fact]
    public void Leave_entitlements_follow_service()
    {
        var leave = Get<ILeaveCalculationService>();
        // An argument of 3 gives 10 days of annual leave and 10 gives 14; medical leave is 0 for 2
        // and 5 for 3.
        Assert.Equal(10m, leave.CalculateAnnualLeaveEntitlement(3));
        Assert.Equal(14m, leave.CalculateAnnualLeaveEntitlement(10));
        Assert.Equal(0m, leave.CalculateMedicalLeaveEntitlement(2));
        Assert.Equal(5m, leave.CalculateMedicalLeaveEntitlement(3));
        // Joining on 1 August leaves five months of 2026: 14 × 5 / 12 = 5.83, which is expected as
        // 5.8. A join date in an earlier year gives the full 14.
        Assert.Equal(5.8m, leave.CalculateProRatedLeave(14m, new DateTime(2026, 8, 1), 2026));
        Assert.Equal(14m, leave.CalculateProRatedLeave(14m, new DateTime(2020, 8, 1), 2026));
        // Maternity leave is 112 days for a citizen and 56 for a foreigner.
        Assert.Equal(112, leave.GetStatutoryEntitlement(LeaveType.Maternity, Nationality.Citizen, 1));
        Assert.Equal(56, leave.GetStatutoryEntitlement(LeaveType.Maternity, Nationality.Foreigner, 1));
    }
}
