// Stand-in for Quaverix.AppBridge, the queue through which this program hands events to other
// programs. Only what this program calls: the publisher contract, the queued row, the payloads and
// AddAppBridge. The receiving program is another product and is not part of this one.
using Microsoft.Extensions.DependencyInjection;

namespace Quaverix.AppBridge
{
    public interface IIntegrationEventPublisher
    {
        Task PublishAsync<T>(string eventType, string? targetApp, T payload, int companyId, string? correlationId = null, CancellationToken ct = default) where T : class;
    }

    /// <summary>
    /// One queued event, a row of the _IntegrationEvents table.
    /// </summary>
    public class IntegrationEvent
    {
        public int Id { get; set; }
        public int CompanyId { get; set; }
        public string EventType { get; set; } = "";
        public string SourceApp { get; set; } = "";
        public string TargetApp { get; set; } = "";
        public string Payload { get; set; } = "{}";
        public string Status { get; set; } = "Pending";
        public string? ErrorMessage { get; set; }
        public int RetryCount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? ProcessedAt { get; set; }
        public string? CorrelationId { get; set; }
    }

    public static class AppBridgeServiceCollectionExtensions
    {
        /// <summary>
        /// The host registers its own publisher; delivery belongs to the receiving program.
        /// </summary>
        public static IServiceCollection AddAppBridge(this IServiceCollection services) => services;
    }
}

namespace Quaverix.AppBridge.Payloads
{
    public class PayrollFinalizedPayload
    {
        public int PayrollRunId { get; set; }
        public int PayrollPeriodYear { get; set; }
        public int PayrollPeriodMonth { get; set; }
        public DateTime FinalizedAt { get; set; }
        public decimal TotalGrossPay { get; set; }
        public decimal TotalNetPay { get; set; }
        public decimal TotalEmployeeCpf { get; set; }
        public decimal TotalEmployerCpf { get; set; }
        public decimal TotalSdl { get; set; }
        public decimal TotalSelfHelpGroup { get; set; }
        public decimal TotalOvertimeAmount { get; set; }
        public decimal TotalAllowances { get; set; }
        public decimal TotalDeductions { get; set; }
        public List<EmployeePayrollSummary> Employees { get; set; } = new();
    }

    public class EmployeePayrollSummary
    {
        public string EmployeeCode { get; set; } = "";
        public string EmployeeName { get; set; } = "";
        public string? Department { get; set; }
        public decimal BasicSalary { get; set; }
        public decimal GrossPay { get; set; }
        public decimal NetPay { get; set; }
        public decimal EmployeeCpf { get; set; }
        public decimal EmployerCpf { get; set; }
        public decimal Sdl { get; set; }
    }
}
