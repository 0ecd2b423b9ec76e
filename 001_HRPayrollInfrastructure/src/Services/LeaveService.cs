/*
 * Tracks leave requests against per-employee, per-type, per-year entitlements, moving days between
 * the entitlement's PendingDays and UsedDays as a request goes from Pending to Approved, Rejected
 * or Cancelled. Each state change looks up the entitlement by employee, leave type and the year of
 * the request's StartDate. It then updates both the request and the entitlement through their
 * repositories and commits them with one SaveChangesAsync on the unit of work. Status is kept as
 * plain strings, so the literals Pending, Approved, Rejected and Cancelled must match exactly
 * across methods. Working-day counting and balance lookup only read data.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Common.Models;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;

namespace HRPayroll.Infrastructure.Services;

public class LeaveService : ILeaveService
{
    private readonly IRepository<LeaveRequest> _leaveRequestRepo;
    private readonly IRepository<LeaveEntitlement> _entitlementRepo;
    /// <summary>
    /// Each workflow method commits its request and entitlement changes with a single call on this
    /// at the end.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public LeaveService(
        IRepository<LeaveRequest> leaveRequestRepo,
        IRepository<LeaveEntitlement> entitlementRepo,
        IUnitOfWork unitOfWork)
    {
        _leaveRequestRepo = leaveRequestRepo;
        _entitlementRepo = entitlementRepo;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Expects the caller to have set NumberOfDays, for example from CalculateWorkingDaysAsync; a
    /// half-day request has it overwritten to 0.5 before the balance check.
    /// </summary>
    public async Task<Result> SubmitLeaveRequestAsync(LeaveRequest request, CancellationToken ct = default)
    {
        var year = request.StartDate.Year;

        // Check leave entitlement exists
        var entitlements = await _entitlementRepo.FindAsync(
            e => e.EmployeeId == request.EmployeeId && e.LeaveType == request.LeaveType && e.Year == year, ct);
        // If several entitlements match, only the first one returned is used.
        var entitlement = entitlements.FirstOrDefault();
        if (entitlement is null)
            return Result.Failure("No leave entitlement found for the selected leave type and year.");

        // Force half-day duration to 0.5
        if (request.IsHalfDay)
            request.NumberOfDays = 0.5m;

        // Check sufficient balance
        var availableBalance = entitlement.BalanceDays - entitlement.PendingDays;
        // Pending days are subtracted so that requests awaiting a decision reserve their days:
        // with BalanceDays 10 and PendingDays 3, 7 are available, so an 8-day request fails and a
        // 7-day request passes.
        if (availableBalance < request.NumberOfDays)
            return Result.Failure($"Insufficient leave balance. Available: {availableBalance:N1} days, Requested: {request.NumberOfDays:N1} days.");

        // Create request with Pending status
        request.Status = "Pending";
        await _leaveRequestRepo.AddAsync(request, ct);

        // Move days to pending
        entitlement.PendingDays += request.NumberOfDays;
        // The reserved days stay in PendingDays until approval, rejection or cancellation releases
        // them.
        await _entitlementRepo.UpdateAsync(entitlement, ct);

        // Every failure return above happens before any repository call, so a failed submission
        // adds and updates nothing.
        await _unitOfWork.SaveChangesAsync(ct);
        return Result.Success();
    }

    public async Task<Result> ApproveLeaveRequestAsync(int requestId, int? approvedByUserId = null, CancellationToken ct = default)
    {
        var request = await _leaveRequestRepo.GetByIdAsync(requestId, ct);
        if (request is null)
            return Result.Failure("Leave request not found.");

        // Only a Pending request may be approved, so a second approval cannot count the same days
        // as used twice.
        if (request.Status != "Pending")
            return Result.Failure($"Cannot approve a request with status '{request.Status}'. Only pending requests can be approved.");

        // The entitlement is keyed by StartDate's year, as in SubmitLeaveRequestAsync, so a
        // request that crosses into the next year is charged entirely to its start year.
        var year = request.StartDate.Year;
        var entitlements = await _entitlementRepo.FindAsync(
            e => e.EmployeeId == request.EmployeeId && e.LeaveType == request.LeaveType && e.Year == year, ct);
        var entitlement = entitlements.FirstOrDefault();
        if (entitlement is null)
            return Result.Failure("No leave entitlement found for this request.");

        // Update request status
        request.Status = "Approved";
        request.ApprovedBy = approvedByUserId;
        request.ApprovedAt = DateTime.UtcNow;
        await _leaveRequestRepo.UpdateAsync(request, ct);

        // Move from pending to used
        entitlement.UsedDays += request.NumberOfDays;
        // Math.Max clamps PendingDays at zero: with 0.5 pending against a 1-day request it becomes
        // 0 rather than -0.5, while UsedDays still grows by the full 1.
        entitlement.PendingDays = Math.Max(0, entitlement.PendingDays - request.NumberOfDays);
        await _entitlementRepo.UpdateAsync(entitlement, ct);

        await _unitOfWork.SaveChangesAsync(ct);
        return Result.Success();
    }

    public async Task<Result> RejectLeaveRequestAsync(int requestId, string reason, int? rejectedByUserId = null, CancellationToken ct = default)
    {
        var request = await _leaveRequestRepo.GetByIdAsync(requestId, ct);
        if (request is null)
            return Result.Failure("Leave request not found.");

        if (request.Status != "Pending")
            return Result.Failure($"Cannot reject a request with status '{request.Status}'. Only pending requests can be rejected.");

        var year = request.StartDate.Year;
        var entitlements = await _entitlementRepo.FindAsync(
            e => e.EmployeeId == request.EmployeeId && e.LeaveType == request.LeaveType && e.Year == year, ct);
        var entitlement = entitlements.FirstOrDefault();
        if (entitlement is null)
            return Result.Failure("No leave entitlement found for this request.");

        // Update request status
        request.Status = "Rejected";
        request.RejectionReason = reason;
        // Rejection reuses the ApprovedBy and ApprovedAt fields for the rejecting user and time,
        // so Status must be read to know which decision they record.
        request.ApprovedBy = rejectedByUserId;
        request.ApprovedAt = DateTime.UtcNow;
        await _leaveRequestRepo.UpdateAsync(request, ct);

        // Release pending days
        entitlement.PendingDays = Math.Max(0, entitlement.PendingDays - request.NumberOfDays);
        // Only PendingDays changes on rejection; UsedDays is left as it was, and the clamp keeps
        // PendingDays from going below zero.
        await _entitlementRepo.UpdateAsync(entitlement, ct);

        await _unitOfWork.SaveChangesAsync(ct);
        return Result.Success();
    }

    public async Task<Result> CancelLeaveRequestAsync(int requestId, CancellationToken ct = default)
    {
        var request = await _leaveRequestRepo.GetByIdAsync(requestId, ct);
        if (request is null)
            return Result.Failure("Leave request not found.");

        // Approved requests can also be cancelled, unlike approve and reject, which accept Pending
        // only; Rejected or Cancelled requests fail here.
        if (request.Status != "Pending" && request.Status != "Approved")
            return Result.Failure($"Cannot cancel a request with status '{request.Status}'. Only pending or approved requests can be cancelled.");

        var year = request.StartDate.Year;
        var entitlements = await _entitlementRepo.FindAsync(
            e => e.EmployeeId == request.EmployeeId && e.LeaveType == request.LeaveType && e.Year == year, ct);
        var entitlement = entitlements.FirstOrDefault();
        if (entitlement is null)
            return Result.Failure("No leave entitlement found for this request.");

        // The status is read before it is overwritten below, so the days are released from
        // whichever bucket holds them: PendingDays for a pending request, UsedDays for an approved
        // one.
        if (request.Status == "Pending")
        {
            entitlement.PendingDays = Math.Max(0, entitlement.PendingDays - request.NumberOfDays);
        }
        else if (request.Status == "Approved")
        {
            entitlement.UsedDays = Math.Max(0, entitlement.UsedDays - request.NumberOfDays);
        }

        await _entitlementRepo.UpdateAsync(entitlement, ct);

        // Set after the entitlement adjustment because the branch above depends on the old status.
        request.Status = "Cancelled";
        await _leaveRequestRepo.UpdateAsync(request, ct);

        await _unitOfWork.SaveChangesAsync(ct);
        return Result.Success();
    }

    /// <summary>
    /// Counts calendar days from start to end inclusive, skipping Saturdays and Sundays and
    /// ignoring the time of day. A Friday-to-Monday range gives 2, and an end before the start
    /// gives 0. The token is not used and the work runs synchronously.
    /// </summary>
    public Task<decimal> CalculateWorkingDaysAsync(DateTime start, DateTime end, bool isHalfDay, CancellationToken ct = default)
    {
        // A half-day returns 0.5 whatever the dates, the same value SubmitLeaveRequestAsync
        // forces.
        if (isHalfDay)
            return Task.FromResult(0.5m);

        // Count working days (Mon-Fri), excluding Saturday and Sunday
        decimal workingDays = 0;
        var current = start.Date;
        var final = end.Date;

        while (current <= final)
        {
            if (current.DayOfWeek != DayOfWeek.Saturday && current.DayOfWeek != DayOfWeek.Sunday)
            {
                workingDays++;
            }
            current = current.AddDays(1);
        }

        return Task.FromResult(workingDays);
    }

    /// <summary>
    /// Returns null when no entitlement exists for that employee, type and year; otherwise the
    /// first match is mapped, with the leave type's enum name as its display text.
    /// </summary>
    public async Task<LeaveBalanceDto?> GetLeaveBalanceAsync(int employeeId, LeaveType leaveType, int year, CancellationToken ct = default)
    {
        var entitlements = await _entitlementRepo.FindAsync(
            e => e.EmployeeId == employeeId && e.LeaveType == leaveType && e.Year == year, ct);

        var entitlement = entitlements.FirstOrDefault();
        if (entitlement is null)
            return null;

        return new LeaveBalanceDto(
            entitlement.LeaveType,
            entitlement.LeaveType.ToString(),
            entitlement.EntitledDays,
            entitlement.CarriedForwardDays,
            entitlement.UsedDays,
            entitlement.PendingDays,
            entitlement.BalanceDays
        );
    }
}
