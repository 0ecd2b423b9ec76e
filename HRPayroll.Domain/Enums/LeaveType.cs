/*
 * Names the seven kinds of leave, from annual to marriage leave.
 */
namespace HRPayroll.Domain.Enums;

public enum LeaveType
{
    AnnualLeave,
    SickLeave,
    Hospitalization,
    Maternity,
    Paternity,
    Birthday,
    Marriage
}
