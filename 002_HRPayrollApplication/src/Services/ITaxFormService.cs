using HRPayroll.Application.Common.Models;

namespace HRPayroll.Application.Services;

public interface ITaxFormService
{
    /// <summary>Generates IR8A data for a given employee and tax year.</summary>
    Task<Result> GenerateIR8AAsync(int employeeId, int taxYear, CancellationToken ct = default);

    /// <summary>Generates IR8S data for a given employee.</summary>
    Task<Result> GenerateIR8SAsync(int employeeId, int taxYear, CancellationToken ct = default);

    /// <summary>Creates IR21 record for a given employee.</summary>
    Task<Result> GenerateIR21Async(int employeeId, CancellationToken ct = default);

    /// <summary>Generates IRAS AIS submission file.</summary>
    Task<Result<byte[]>> GenerateAisSubmissionFileAsync(int taxYear, CancellationToken ct = default);

    /// <summary>Generates CPF submission file.</summary>
    Task<Result<byte[]>> GenerateCpfSubmissionFileAsync(int payrollRunId, CancellationToken ct = default);
}
