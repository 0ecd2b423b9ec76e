/*
 * Covers the notification lifecycle. CheckAndCreateNotificationsAsync generates entries,
 * GetActiveNotificationsAsync reads them as DTOs, and DismissAsync or MarkAsReadAsync changes one
 * notification by its id.
 */
using HRPayroll.Application.DTOs;

namespace HRPayroll.Application.Common.Interfaces;

public interface INotificationService
{
    Task CheckAndCreateNotificationsAsync(CancellationToken ct = default);
    Task<IReadOnlyList<NotificationDto>> GetActiveNotificationsAsync(CancellationToken ct = default);
    Task DismissAsync(int notificationId, CancellationToken ct = default);
    Task MarkAsReadAsync(int notificationId, CancellationToken ct = default);
}
