/*
 * Produces payslip PDFs as bytes, either plain or protected with a password. It can also write
 * every payslip of a payroll run into a directory and return a string.
 */
using HRPayroll.Application.DTOs;
using System.Threading.Tasks;

namespace HRPayroll.Application.Common.Interfaces;

public interface IPdfGenerator
{
    Task<byte[]> GeneratePayslipAsync(PayslipDto payslip);
    Task<byte[]> GeneratePayslipWithPasswordAsync(PayslipDto payslip, string password);
    Task<string> GenerateBatchPayslipsAsync(int payrollRunId, string outputDirectory, CancellationToken ct = default);
}
