using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.Services;

/// <summary>
/// Statutory leave entitlement rules; annual leave is keyed on years of service, medical leave on
/// months.
/// </summary>
public interface ILeaveCalculationService
{
    /// <summary>
    /// Returns the statutory annual leave entitlement in days based on years of service.
    /// </summary>
    decimal CalculateAnnualLeaveEntitlement(int yearsOfService);

    /// <summary>
    /// Returns the statutory medical leave entitlement in days based on months of service.
    /// </summary>
    decimal CalculateMedicalLeaveEntitlement(int monthsOfService);

    /// <summary>
    /// Returns the pro-rated leave entitlement if the employee joined mid-year.
    /// </summary>
    decimal CalculateProRatedLeave(decimal fullEntitlement, DateTime dateJoined, int year);

    /// <summary>
    /// Returns the general statutory entitlement for any leave type.
    /// </summary>
    int GetStatutoryEntitlement(LeaveType leaveType, Nationality nationality, int yearsOfService);
}
