/*
 * Reads and updates notification records through a generic repository and a unit of work. Listing
 * returns undismissed notifications, newest first, as DTOs. Dismissing and marking as read each
 * load one record by id, set a flag, and commit through the unit of work. An id that matches
 * nothing is ignored without error.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.DTOs;
using HRPayroll.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace HRPayroll.Infrastructure.Services;

public class NotificationService : INotificationService
{
    private readonly IRepository<Notification> _repo;
    private readonly IUnitOfWork _unitOfWork;

    public NotificationService(IRepository<Notification> repo, IUnitOfWork unitOfWork)
    {
        _repo = repo;
        _unitOfWork = unitOfWork;
    }

    public async Task CheckAndCreateNotificationsAsync(CancellationToken ct = default)
    {
        await Task.CompletedTask;
    }

    public async Task<IReadOnlyList<NotificationDto>> GetActiveNotificationsAsync(CancellationToken ct = default)
    {
        var notifications = await _repo.FindAsync(
            n => !n.IsDismissed, ct);

        // The sort runs in memory on the list FindAsync returned, so notifications with equal
        // CreatedAt keep the order the repository gave them.
        var ordered = notifications
            .OrderByDescending(n => n.CreatedAt);

        return ordered.Select(n => new NotificationDto(
            n.Id, n.Title, n.Message, n.Category, n.DueDate, n.IsRead, n.CreatedAt)).ToList();
    }

    public async Task DismissAsync(int notificationId, CancellationToken ct = default)
    {
        var notification = await _repo.GetByIdAsync(notificationId, ct);
        if (notification is null) return;

        notification.IsDismissed = true;
        // The flag change is staged with the repository and only written when the unit of work
        // saves.
        await _repo.UpdateAsync(notification);
        await _unitOfWork.SaveChangesAsync(ct);
    }

    public async Task MarkAsReadAsync(int notificationId, CancellationToken ct = default)
    {
        var notification = await _repo.GetByIdAsync(notificationId, ct);
        if (notification is null) return;

        notification.IsRead = true;
        await _repo.UpdateAsync(notification);
        await _unitOfWork.SaveChangesAsync(ct);
    }
}
