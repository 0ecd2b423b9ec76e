using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.Services;

/// <summary>
/// Leave request lifecycle: submit, then approve, reject or cancel by request id.
/// </summary>
public interface ILeaveService
{
    /// <summary>
    /// Submits a leave request for approval.
    /// </summary>
    Task<Result> SubmitLeaveRequestAsync(LeaveRequest request, CancellationToken ct = default);

    /// <summary>
    /// Approves a leave request.
    /// </summary>
    Task<Result> ApproveLeaveRequestAsync(int requestId, int? approvedByUserId = null, CancellationToken ct = default);

    /// <summary>
    /// Rejects a leave request.
    /// </summary>
    Task<Result> RejectLeaveRequestAsync(int requestId, string reason, int? rejectedByUserId = null, CancellationToken ct = default);

    /// <summary>
    /// Cancels a leave request.
    /// </summary>
    Task<Result> CancelLeaveRequestAsync(int requestId, CancellationToken ct = default);

    /// <summary>
    /// Calculates working days between two dates.
    /// </summary>
    Task<decimal> CalculateWorkingDaysAsync(DateTime start, DateTime end, bool isHalfDay, CancellationToken ct = default);

    /// <summary>
    /// Gets the current leave balance for an employee and leave type.
    /// </summary>
    Task<LeaveBalanceDto> GetLeaveBalanceAsync(int employeeId, LeaveType leaveType, int year, CancellationToken ct = default);
}
