/*
 * Runs the import, export and submission-file services against a TestHost database and checks what
 * they produce. Tests add employees, usually calculate and finalise a run through
 * FinalizedRunAsync, and change rows directly through UpdateAsync between calls, so they reach
 * each error case in turn before the success case. Excel output is checked by reading it back
 * through the import parser. The Wise, AIS and CPF files are split into lines and checked field by
 * field, and the CPF file is checked at fixed character positions.
 */
using System.Text;
using ClosedXML.Excel;
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Application.Services;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Enums;
using HRPayroll.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace HRPayroll.Tests.Infrastructure;

/// <summary>
/// Jobs 14-18: Excel import and export, the Wise payment file, tax forms, the AIS and CPF files.
/// </summary>
public class FileTests
{
    /// <summary>
    /// Calculates the month's payroll, finds the run by its period, finalises it and returns its
    /// id; the month is March 2026 unless given otherwise.
    /// </summary>
    private static async Task<int> FinalizedRunAsync(TestHost host, int year = 2026, int month = 3)
    {
        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(year, month);
        var runId = (await host.Get<IPayrollRepository>().GetByPeriodAsync(year, month))!.Id;
        await host.Get<IPayrollCalculationService>().FinalizePayrollAsync(runId);
        return runId;
    }

    /// <summary>
    /// Changes rows through a context from its own scope and saves them, so the changes reach the
    /// database before the next service call.
    /// </summary>
    private static async Task UpdateAsync(TestHost host, Action<HRPayrollDbContext> change)
    {
        using var scope = host.Provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>();
        change(db);
        await db.SaveChangesAsync();
    }

    [Fact]
    public async Task Import_template_parses_without_errors()
    {
        using var host = new TestHost();
        var excel = host.Get<IImportExportService>();
        // The template holds one sample row, which is parsed as sheet row 2 beneath the header.
        var (rows, errors) = await excel.ParseEmployeeImportFile(new MemoryStream(excel.GenerateEmployeeImportTemplate()));
        Assert.Empty(errors);
        var row = Assert.Single(rows);
        Assert.Equal(("John Doe", "15/03/1990", 5000m, 2), (row.FullName, row.DateOfBirth, row.BasicSalary, row.RowNumber));
    }

    [Fact]
    public async Task Import_reports_row_errors_and_a_blank_sheet()
    {
        using var host = new TestHost();
        var excel = host.Get<IImportExportService>();
        using var book = new XLWorkbook();
        var sheet = book.AddWorksheet("Employees");
        // Only the header's first cell is filled. Row 2 stays empty, and row 3 has no name, bad
        // values in columns 7, 8 and 20 and a valid nationality in column 9.
        sheet.Cell(1, 1).Value = "Full Name*";
        sheet.Cell(3, 7).Value = "5/3/1990";
        sheet.Cell(3, 8).Value = "Robot";
        sheet.Cell(3, 9).Value = "Citizen";
        sheet.Cell(3, 20).Value = "abc";
        var stream = new MemoryStream();
        book.SaveAs(stream);
        stream.Position = 0;

        var (rows, errors) = await excel.ParseEmployeeImportFile(stream);
        Assert.Empty(rows); // a row with errors is not imported
        // Errors carry the sheet's own row number, here 3.
        Assert.Contains("Row 3: Full Name is required", errors);
        Assert.Contains("Row 3: Date of Birth '5/3/1990' is not in dd/MM/yyyy format", errors);
        Assert.Contains("Row 3: Gender 'Robot' is not valid (use Male or Female)", errors);
        Assert.Contains("Row 3: Basic Salary 'abc' is not a valid number", errors);
        Assert.DoesNotContain(errors, e => e.Contains("Nationality"));

        // With rows 2 and 3 gone only the header is left, which gives the single no-data error.
        sheet.Rows(2, 3).Delete();
        var blank = new MemoryStream();
        book.SaveAs(blank);
        blank.Position = 0;
        Assert.Equal(["The file contains no data rows."], (await excel.ParseEmployeeImportFile(blank)).Errors);
    }

    [Fact]
    public async Task Export_reads_back_through_the_parser()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        // The export is read back by the import parser, so a change to either side's columns or
        // formats shows up here.
        await host.AddEmployeeAsync("E001", 5000m, e => e.IdDocumentNumber = "S1234567A");
        var excel = host.Get<IImportExportService>();
        var (rows, errors) = await excel.ParseEmployeeImportFile(new MemoryStream(await excel.ExportEmployeesToExcel()));
        Assert.Empty(errors);
        var row = Assert.Single(rows);
        Assert.Equal(("Employee E001", "NRIC/FIN", "15/03/1990", "Citizen", 5000m), (row.FullName, row.IdDocumentType, row.DateOfBirth, row.Nationality, row.BasicSalary));
    }

    [Fact]
    public async Task Wise_file_pays_positive_net_pay_and_escapes_commas()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m, e => e.FullName = "Tan, Ah Kow");
        // E002's loan deduction of 200 exceeds its salary of 100, so its net pay is not positive
        // and it gets no payment line; the file holds only the header and E001.
        await host.AddEmployeeAsync("E002", 100m, e => e.SalaryComponents.Add(new SalaryComponent { ComponentType = PayComponentType.Deduction, ComponentName = "Loan", Amount = 200m, EffectiveFrom = new DateTime(2024, 1, 1) }));
        var runId = await FinalizedRunAsync(host);

        var lines = Encoding.UTF8.GetString(await host.Get<IImportExportService>().GenerateWisePaymentFile(runId)).TrimEnd().Split(Environment.NewLine);
        Assert.Equal(2, lines.Length);
        // The name that contains a comma is quoted, and the reference joins the run's year and
        // month with the employee code.
        Assert.Equal("\"Tan, Ah Kow\",E001@example.com,PAYROLL-202603-E001,PERSON,SGD,3995.50,SGD,SGD,,1234567890,,", lines[1]);
        // A run id that does not exist throws rather than giving an empty file.
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.Get<IImportExportService>().GenerateWisePaymentFile(999));
    }

    [Fact]
    public async Task Tax_forms_are_stored_from_finalized_entries()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        var employee = await host.AddEmployeeAsync("E001", 5000m);
        await FinalizedRunAsync(host, 2026, 3);
        // April is calculated but left open, so its entry must not count toward the 2026 forms.
        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 4); // not finalized
        var tax = host.Get<ITaxFormService>();

        Assert.True((await tax.GenerateIR8AAsync(employee.Id, 2026)).IsSuccess);
        // Generating IR8A a second time also succeeds, and only one IR8A is stored, as checked
        // below.
        Assert.True((await host.Get<ITaxFormService>().GenerateIR8AAsync(employee.Id, 2026)).IsSuccess);
        Assert.True((await host.Get<ITaxFormService>().GenerateIR8SAsync(employee.Id, 2026)).IsSuccess);
        // IR21 needs a resignation date, and the message names the employee by full name.
        Assert.StartsWith("Employee Employee E001 does not have a resignation date", (await tax.GenerateIR21Async(employee.Id)).Error);
        // An unknown employee id gives a failed result rather than an exception.
        Assert.True((await tax.GenerateIR8AAsync(999, 2026)).IsFailure);

        await UpdateAsync(host, db => db.Employees.Single().DateResigned = new DateTime(2026, 6, 30));
        Assert.True((await host.Get<ITaxFormService>().GenerateIR21Async(employee.Id)).IsSuccess);

        using var scope = host.Provider.CreateScope();
        var forms = await scope.ServiceProvider.GetRequiredService<HRPayrollDbContext>().TaxForms.ToListAsync();
        // Exactly one form of each type is stored, despite the repeated IR8A.
        Assert.Equal([TaxFormType.IR8A, TaxFormType.IR8S, TaxFormType.IR21], forms.Select(f => f.FormType).Order());
        var ir8a = forms.Single(f => f.FormType == TaxFormType.IR8A).FormData;
        // The income of 5,000 is March alone; 4,000 is that amount less the employee CPF of 20%,
        // which is 1,000.
        Assert.Contains("\"totalGrossIncome\": 5000", ir8a);
        Assert.Contains("\"netRemuneration\": 4000", ir8a);
    }

    [Fact]
    public async Task Ais_file_has_header_records_and_footer()
    {
        using var host = new TestHost();
        var user = await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m);
        await host.AddEmployeeAsync("E002", 3000m);
        var tax = host.Get<ITaxFormService>();
        // The UEN is checked before the payroll entries, so the errors appear one at a time as the
        // setup grows.
        Assert.StartsWith("Company UEN is not configured", (await tax.GenerateAisSubmissionFileAsync(2026)).Error);

        await UpdateAsync(host, db => db.Companies.Single().Uen = "201912345K");
        Assert.StartsWith("No employees with finalized payroll entries", (await host.Get<ITaxFormService>().GenerateAisSubmissionFileAsync(2026)).Error);

        await FinalizedRunAsync(host);
        // After the run, E002 is marked inactive and resigned on 31 March.
        await UpdateAsync(host, db => { var left = db.Employees.Single(e => e.EmployeeCode == "E002"); left.IsActive = false; left.DateResigned = new DateTime(2026, 3, 31); });
        var lines = Encoding.UTF8.GetString((await host.Get<ITaxFormService>().GenerateAisSubmissionFileAsync(2026)).Value).TrimEnd().Split(Environment.NewLine);
        Assert.Equal("0|201912345K|My Company Pte Ltd|2026|O|201912345K", lines[0]);
        // Both employees appear as detail records with the same ID number.
        Assert.Equal(2, lines.Count(l => l.StartsWith("1|3|S1234567A|")));
        Assert.Contains("|31032026|", lines.Single(l => l.Contains("|Employee E002|"))); // left during the year, still reported
        Assert.Equal("9|2|800000", lines[^1]); // 5,000 + 3,000 in cents: employee CPF is its own field, not taken off
    }

    [Fact]
    public async Task Cpf_file_has_150_character_records()
    {
        using var host = new TestHost();
        await host.SignInAsync();
        await host.AddEmployeeAsync("E001", 5000m);
        // E001 has no March join or leave date, E002 joins in March, E003 resigns in March, and
        // E004 both joins and leaves in March.
        await host.AddEmployeeAsync("E002", 3000m, e => e.DateJoined = new DateTime(2026, 3, 10));
        await host.AddEmployeeAsync("E003", 3000m, e => e.DateResigned = new DateTime(2026, 3, 20));
        await host.AddEmployeeAsync("E004", 3000m, e => { e.DateJoined = new DateTime(2026, 3, 2); e.LastWorkingDate = new DateTime(2026, 3, 27); });
        await host.Get<IPayrollCalculationService>().CalculatePayrollAsync(2026, 3);
        var runId = (await host.Get<IPayrollRepository>().GetByPeriodAsync(2026, 3))!.Id;
        Assert.StartsWith("Payroll run must be Finalized or Paid", (await host.Get<ITaxFormService>().GenerateCpfSubmissionFileAsync(runId)).Error);
        await host.Get<IPayrollCalculationService>().FinalizePayrollAsync(runId);
        // A finalised run still fails until the submission number setting holds a value.
        Assert.StartsWith("CPF Submission Number is not configured", (await host.Get<ITaxFormService>().GenerateCpfSubmissionFileAsync(runId)).Error);

        await UpdateAsync(host, db => db.CompanySettings.Single(s => s.Key == "Cpf:SubmissionNumber").Value = "20191234");
        // This value is refused as malformed.
        Assert.StartsWith("Invalid CPF Submission Number format", (await host.Get<ITaxFormService>().GenerateCpfSubmissionFileAsync(runId)).Error);
        await UpdateAsync(host, db => db.CompanySettings.Single(s => s.Key == "Cpf:SubmissionNumber").Value = "201912345k-pte-01");

        // The records are ASCII and separated by CR LF with no trailing separator, since every
        // piece of the split must be 150 characters long.
        var lines = Encoding.ASCII.GetString((await host.Get<ITaxFormService>().GenerateCpfSubmissionFileAsync(runId)).Value).Split("\r\n");
        Assert.All(lines, l => Assert.Equal(150, l.Length));
        // The header carries the submission number in upper case with its hyphens removed, taken
        // from 201912345k-pte-01.
        Assert.StartsWith("F 201912345KPTE01 01", lines[0]);
        // Records with 1 at index 1 and 01 at indexes 26–27 are per-employee details. The name at
        // indexes 70–135 keys the status letter at index 69, and a duplicate name would make
        // ToDictionary throw.
        var cpfDetails = lines.Where(l => l[1] == '1' && l[26..28] == "01").ToDictionary(l => l[70..136].Trim(), l => l[69]);
        // The four setups above give E, N, L and O in that order.
        Assert.Equal(('E', 'N', 'L', 'O'), (cpfDetails["EMPLOYEE E001"], cpfDetails["EMPLOYEE E002"], cpfDetails["EMPLOYEE E003"], cpfDetails["EMPLOYEE E004"]));
        // The matching summary record holds the count of those detail records as seven digits at
        // indexes 40–46.
        Assert.Equal($"{cpfDetails.Count:D7}", lines.Single(l => l[1] == '0' && l[26..28] == "01")[40..47]);
        // The last record holds the total number of records in the file, header and last record
        // included, at indexes 20–26.
        Assert.Equal($"{lines.Length:D7}", lines[^1][20..27]);
    }
}
