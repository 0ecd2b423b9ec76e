/*
 * Maps a race to a self-help group and computes that group's amount from the total monthly wage.
 */
using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.Services;

public interface ISelfHelpGroupService
{
    decimal Calculate(SelfHelpGroup group, decimal totalMonthlyWage);
    SelfHelpGroup DetermineGroup(Race race);
}
