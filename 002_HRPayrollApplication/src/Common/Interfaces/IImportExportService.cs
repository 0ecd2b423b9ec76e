/*
 * Converts employee data to and from spreadsheet bytes, and builds a payment file for a single
 * payroll run.
 */
using HRPayroll.Application.DTOs;

namespace HRPayroll.Application.Common.Interfaces;

public interface IImportExportService
{
    byte[] GenerateEmployeeImportTemplate();
    /// <summary>
    /// Parsing returns the rows it read alongside a list of error messages, instead of returning a
    /// single pass or fail outcome.
    /// </summary>
    Task<(List<EmployeeImportDto> Rows, List<string> Errors)> ParseEmployeeImportFile(Stream fileStream);
    Task<byte[]> ExportEmployeesToExcel();
    Task<byte[]> GenerateWisePaymentFile(int payrollRunId);
}
