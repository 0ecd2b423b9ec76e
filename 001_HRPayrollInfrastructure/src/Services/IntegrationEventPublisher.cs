/*
 * Records an integration event as a Pending row, with the payload serialized to JSON, and saves it
 * at once. SaveChangesAsync also commits any other changes tracked by the same context. When no
 * correlationId is given, a new GUID is used in its 32-digit form without hyphens.
 */
using Quaverix.AppBridge;
using HRPayroll.Infrastructure.Persistence;
using System.Text.Json;

namespace HRPayroll.Infrastructure.Services;

public class IntegrationEventPublisher : IIntegrationEventPublisher
{
    private readonly HRPayrollDbContext _db;

    public IntegrationEventPublisher(HRPayrollDbContext db)
    {
        _db = db;
    }

    public async Task PublishAsync<T>(string eventType, string? targetApp, T payload, int companyId, string? correlationId = null, CancellationToken ct = default) where T : class
    {
        var evt = new IntegrationEvent
        {
            CompanyId = companyId,
            EventType = eventType,
            SourceApp = "MassHR",
            TargetApp = targetApp,
            Payload = JsonSerializer.Serialize(payload),
            Status = "Pending",
            CorrelationId = correlationId ?? Guid.NewGuid().ToString("N"),
            CreatedAt = DateTime.UtcNow,
        };

        _db.IntegrationEvents.Add(evt);
        await _db.SaveChangesAsync(ct);
    }
}
