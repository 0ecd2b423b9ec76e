/*
 * Checks payslip PDFs, database backup and restore, and the employee cap. Payslips are written
 * either in a batch for a calculated run, one password-protected file per employee, or singly from
 * a PayslipDto held in memory. Their text is read back by running pdftotext and matching strings.
 * The backup test saves, lists and restores a backup and confirms an employee added afterwards is
 * gone. The last test asks the cap service whether employees may be added.
 */
using System.Diagnostics;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.DTOs;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf.IO;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 13, 20 and 21: payslip PDFs, backups and the employee cap.
/// </summary>
public class PayslipAndBackupTests
{
    /// <summary>
    /// The PDF's text as poppler's pdftotext reads it.
    /// </summary>
    private static string PdfText(string path, string? password = null)
    {
        // Standard output is read to the end before waiting for exit, so a full pipe cannot stall
        // the child process.
        var psi = new ProcessStartInfo("pdftotext") { RedirectStandardOutput = true, RedirectStandardError = true };
        // -upw supplies the user password of an encrypted file.
        if (password is not null) { psi.ArgumentList.Add("-upw"); psi.ArgumentList.Add(password); }
        psi.ArgumentList.Add(path);
        // "-" tells pdftotext to write the text to standard output instead of a file.
        psi.ArgumentList.Add("-");
        using var process = Process.Start(psi)!;
        var text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    [Fact]
    public async Task Batch_payslips_are_written_password_protected()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        using (var scope = host.Provider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
            var finance = await db.Departments.FirstAsync(d => d.Code == "FIN");
            await TestHost.AddEmployeeAsync(db, "E001", 5000m, e => e.DepartmentId = finance.Id);
        }
        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3);
        var runId = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!.Id;
        var output = Path.Combine(host.Folder, "payslips");

        await host.Get<IPdfGenerator>().GenerateBatchPayslipsAsync(runId, output);

        // Batch files are named by employee code, then year and month.
        var file = Path.Combine(output, "Payslip_E001_202603.pdf");
        // Without a password the file will not open.
        Assert.ThrowsAny<Exception>(() => PdfReader.Open(file, PdfDocumentOpenMode.Import));
        Assert.Equal(1, PdfReader.Open(file, "567A15031990", PdfDocumentOpenMode.Import).PageCount); // NRIC's last four + DOB
        var text = PdfText(file, "567A15031990");
        Assert.Contains("Employee E001", text);
        Assert.Contains("SGD 3,995.50", text);
        // The NRIC is printed with its middle replaced by asterisks.
        Assert.Contains("S****567A", text);
        // The department name comes from the employee's row, set to Finance above.
        Assert.Contains("Department: Finance", text);
    }

    [Fact]
    public async Task Single_payslip_shows_every_section_and_long_ones_flow_onto_more_pages()
    {
        using var host = new TestHost();
        var pdf = host.Get<IPdfGenerator>();
        var payslip = new PayslipDto
        {
            CompanyName = "Acme Pte Ltd", PayrollYear = 2026, PayrollMonth = 3, EmployeeName = "Tan Ah Kow", NetPay = 4000m,
            Earnings = [new("Basic Salary", 5000m)], Deductions = [new("Employee CPF", 1000m)], EmployerContributions = [new("SDL", 11.25m)],
        };
        var path = Path.Combine(host.Folder, "one.pdf");
        await File.WriteAllBytesAsync(path, await pdf.GeneratePayslipAsync(payslip));
        var text = PdfText(path);
        // The fixed header, every section title and the page footer appear even when sections hold
        // one line or none.
        foreach (var part in new[] { "PAYSLIP", "March 2026", "Tan Ah Kow", "EARNINGS", "DEDUCTIONS", "NET PAY", "EMPLOYER CONTRIBUTIONS", "YEAR-TO-DATE SUMMARY", "LEAVE BALANCES", "Page 1 of 1" })
            Assert.Contains(part, text);

        // The record's with-copy keeps every other field and swaps in 120 earnings lines, enough
        // to run onto three pages.
        var longSlip = payslip with { Earnings = Enumerable.Range(1, 120).Select(i => new PayslipLineDto($"Allowance {i}", i)).ToList() };
        await File.WriteAllBytesAsync(path, await pdf.GeneratePayslipAsync(longSlip));
        text = PdfText(path);
        Assert.Contains("Page 3 of 3", text);
        Assert.Contains("Allowance 120", text);
        // Splitting gives one more piece than there are matches, so 3 means the PAYSLIP header is
        // printed once on each of the three pages.
        Assert.Equal(3, text.Split("PAYSLIP").Length - 1);
    }

    [Fact]
    public async Task Backup_lists_and_restores_the_database()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var backups = host.Get<IDatabaseBackupService>();
        var path = await backups.BackupAsync();
        // Backups are written under the directory the service reports.
        Assert.StartsWith(backups.GetBackupDirectory(), path);
        Assert.Equal(path, Assert.Single(await backups.GetAvailableBackupsAsync()).FilePath);

        await host.AddEmployeeAsync("E001", 5000m);
        // Restoring replaces the current data, so the employee added after the backup disappears.
        await backups.RestoreAsync(path);

        using var scope = host.Provider.CreateScope();
        Assert.Equal(0, await scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>().Employees.CountAsync());
        // A path with no file behind it is refused with FileNotFoundException.
        await Assert.ThrowsAsync<FileNotFoundException>(() => backups.RestoreAsync(Path.Combine(host.Folder, "none.db")));
    }

    [Fact]
    public async Task Refused_licence_allows_no_employees()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m);
        // Even with one employee already stored, the service answers false, with the counts 1 and
        // 0.
        Assert.Equal((false, 1, 0), await host.Get<IEmployeeCapService>().CanAddEmployeesAsync());
    }
}
