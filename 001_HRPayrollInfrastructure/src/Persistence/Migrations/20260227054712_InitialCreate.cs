/*
 * Builds the SQLite schema for the HR and payroll data and tears it down again. Up creates each
 * table, then an index on each foreign-key column. A table referenced by a foreign key is always
 * created before the table that references it: Departments precede Employees, Companies and Users
 * precede UserCompanies, Employees precede every table keyed to an employee, and PayrollRuns and
 * PayrollEntries precede the rows that point at them. Down drops the same tables, removing each
 * referencing table before the table it references. Column types follow the SQLite provider:
 * booleans are INTEGER, and dates and decimals are TEXT.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace HRPayroll.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Companies is referenced by a foreign key only from UserCompanies. The CompanyId
            // columns in the other tables are plain integers, so deleting a company removes only
            // its links to users and leaves its departments, employees, payroll and other rows in
            // place.
            migrationBuilder.CreateTable(
                name: "Companies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Uen = table.Column<string>(type: "TEXT", nullable: true),
                    Address = table.Column<string>(type: "TEXT", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The Sqlite:Autoincrement annotation makes Id an INTEGER PRIMARY KEY
                    // AUTOINCREMENT column. Ids therefore keep rising, and the id of a deleted row
                    // is not handed out again; the same holds for every table below.
                    table.PrimaryKey("PK_Companies", x => x.Id);
                });

            // Settings are key and value text pairs per company. Nothing makes Key unique within a
            // company, so two rows with the same CompanyId and Key can both be stored. Both
            // columns are required, so neither can be NULL.
            migrationBuilder.CreateTable(
                name: "CompanySettings",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CompanySettings", x => x.Id);
                });

            // Departments require both Name and Code. Neither carries a unique constraint, so the
            // database accepts duplicate codes within one company.
            migrationBuilder.CreateTable(
                name: "Departments",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Employees.DepartmentId points at this key, and the constraint on that column
                    // decides what happens when a department is deleted.
                    table.PrimaryKey("PK_Departments", x => x.Id);
                });

            // LeaveRequests stores EmployeeId with no foreign key. Deleting an employee therefore
            // leaves these rows behind, and a request may hold an employee id that matches no row.
            // NumberOfDays is a decimal, so fractional counts such as 0.5 can be stored. Status is
            // free TEXT, so its allowed values come only from the code that writes it.
            migrationBuilder.CreateTable(
                name: "LeaveRequests",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    LeaveType = table.Column<int>(type: "INTEGER", nullable: false),
                    StartDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    NumberOfDays = table.Column<decimal>(type: "TEXT", nullable: false),
                    IsHalfDay = table.Column<bool>(type: "INTEGER", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    ApprovedBy = table.Column<int>(type: "INTEGER", nullable: true),
                    ApprovedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    RejectionReason = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // ApprovedBy is a plain nullable integer with no foreign key to Users.
                    // ApprovedBy, ApprovedAt and RejectionReason stay NULL until a writer sets
                    // them.
                    table.PrimaryKey("PK_LeaveRequests", x => x.Id);
                });

            // Notifications have a CompanyId but no user column. IsRead and IsDismissed are
            // therefore held once per notification for the whole company, not once per user.
            // DueDate is nullable, while CreatedAt is required.
            migrationBuilder.CreateTable(
                name: "Notifications",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    Category = table.Column<string>(type: "TEXT", nullable: false),
                    DueDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsDismissed = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Notifications", x => x.Id);
                });

            // A run is identified by its PayrollPeriodYear and PayrollPeriodMonth integers, and no
            // unique index stops two runs for the same company and period. EmployeeCount and the
            // Total columns are stored values. The database does not keep them in line with
            // PayrollEntries; they change only when written.
            migrationBuilder.CreateTable(
                name: "PayrollRuns",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    PayrollPeriodYear = table.Column<int>(type: "INTEGER", nullable: false),
                    PayrollPeriodMonth = table.Column<int>(type: "INTEGER", nullable: false),
                    RunDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    FinalizedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    EmployeeCount = table.Column<int>(type: "INTEGER", nullable: false),
                    TotalGrossPay = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalNetPay = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalEmployeeCpf = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalEmployerCpf = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalSdl = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Deleting a run cascades to its PayrollEntries through the key declared on
                    // that table, and from there to their PayrollEntryLines.
                    table.PrimaryKey("PK_PayrollRuns", x => x.Id);
                });

            // Holidays store both Date and a separate Year integer. Nothing in the schema ties
            // Year to the year inside Date, so the two agree only if the code that writes them
            // keeps them in step.
            migrationBuilder.CreateTable(
                name: "PublicHolidays",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    IsRecurring = table.Column<bool>(type: "INTEGER", nullable: false),
                    Remarks = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PublicHolidays", x => x.Id);
                });

            // FormData is required TEXT and holds the form data as one text value. EmployeeId has
            // no foreign key, so tax forms remain after the employee they name is deleted.
            migrationBuilder.CreateTable(
                name: "TaxForms",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    FormType = table.Column<int>(type: "INTEGER", nullable: false),
                    TaxYear = table.Column<int>(type: "INTEGER", nullable: false),
                    FormData = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    GeneratedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TaxForms", x => x.Id);
                });

            // Users has no CompanyId and reaches companies only through UserCompanies, so deleting
            // a company never removes a user row. PinHash is required, so a user cannot be
            // inserted without one.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Email = table.Column<string>(type: "TEXT", nullable: false),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: false),
                    PinHash = table.Column<string>(type: "TEXT", nullable: false),
                    FullName = table.Column<string>(type: "TEXT", nullable: false),
                    Role = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    LastLoginAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // There is no unique index on Email or PhoneNumber, so the database itself
                    // accepts two users with the same values.
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // One row carries an employee's personal, statutory, employment and bank details.
            // Coded fields such as Gender, Nationality, Race and EmploymentType are INTEGER, so
            // the stored number, not a name, is what persists. DepartmentId is the only nullable
            // foreign key in this schema, so an employee may belong to no department.
            migrationBuilder.CreateTable(
                name: "Employees",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeCode = table.Column<string>(type: "TEXT", nullable: false),
                    FullName = table.Column<string>(type: "TEXT", nullable: false),
                    PreferredName = table.Column<string>(type: "TEXT", nullable: true),
                    Nric = table.Column<string>(type: "TEXT", nullable: true),
                    IdDocumentType = table.Column<int>(type: "INTEGER", nullable: false),
                    IdDocumentNumber = table.Column<string>(type: "TEXT", nullable: true),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    DateOfBirth = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Gender = table.Column<int>(type: "INTEGER", nullable: false),
                    Nationality = table.Column<int>(type: "INTEGER", nullable: false),
                    PrStatus = table.Column<int>(type: "INTEGER", nullable: true),
                    Race = table.Column<int>(type: "INTEGER", nullable: false),
                    SelfHelpGroup = table.Column<int>(type: "INTEGER", nullable: false),
                    MaritalStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    CountryOfResidency = table.Column<string>(type: "TEXT", nullable: false),
                    IsSingaporeBased = table.Column<bool>(type: "INTEGER", nullable: false),
                    IsCpfApplicable = table.Column<bool>(type: "INTEGER", nullable: false),
                    PayCurrency = table.Column<int>(type: "INTEGER", nullable: false),
                    Designation = table.Column<string>(type: "TEXT", nullable: false),
                    EmploymentType = table.Column<int>(type: "INTEGER", nullable: false),
                    DateJoined = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DateResigned = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastWorkingDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    BankName = table.Column<string>(type: "TEXT", nullable: true),
                    BankCode = table.Column<string>(type: "TEXT", nullable: true),
                    BranchCode = table.Column<string>(type: "TEXT", nullable: true),
                    AccountNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PaymentMode = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    DepartmentId = table.Column<int>(type: "INTEGER", nullable: true)
                },
                constraints: table =>
                {
                    // EmployeeCode, Nric and IdDocumentNumber carry no unique constraint, so
                    // uniqueness within a company is not enforced by the database.
                    table.PrimaryKey("PK_Employees", x => x.Id);
                    // No onDelete is given, so the key uses NO ACTION. Where foreign keys are
                    // enforced, deleting a department that employees still point at is rejected
                    // instead of clearing their DepartmentId.
                    table.ForeignKey(
                        name: "FK_Employees_Departments_DepartmentId",
                        column: x => x.DepartmentId,
                        principalTable: "Departments",
                        principalColumn: "Id");
                });

            // Each row links one user to one company and carries its own Role text and an
            // IsDefault flag. No unique index covers UserId and CompanyId, so the same pair can be
            // linked twice, and nothing limits a user to one default company.
            migrationBuilder.CreateTable(
                name: "UserCompanies",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<int>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    IsDefault = table.Column<bool>(type: "INTEGER", nullable: false),
                    Role = table.Column<string>(type: "TEXT", maxLength: 20, nullable: false, defaultValue: "Employee")
                },
                constraints: table =>
                {
                    // SQLite does not enforce the declared maxLength of 20 on TEXT. A row inserted
                    // without a Role value gets the column default Employee.
                    table.PrimaryKey("PK_UserCompanies", x => x.Id);
                    // Deleting a company deletes its links to users but keeps the users
                    // themselves.
                    table.ForeignKey(
                        name: "FK_UserCompanies_Companies_CompanyId",
                        column: x => x.CompanyId,
                        principalTable: "Companies",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user deletes all of that user's company links and leaves the
                    // companies untouched.
                    table.ForeignKey(
                        name: "FK_UserCompanies_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The schema does not limit records to one per employee per Date. ClockIn and ClockOut
            // are nullable, so a record may hold one time or none. WorkedHours and OvertimeHours
            // are required, so such a record still stores explicit numbers, for example 0.
            migrationBuilder.CreateTable(
                name: "AttendanceRecords",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    Date = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ClockIn = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ClockOut = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    WorkedHours = table.Column<decimal>(type: "TEXT", nullable: false),
                    OvertimeHours = table.Column<decimal>(type: "TEXT", nullable: false),
                    Remarks = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AttendanceRecords", x => x.Id);
                    // Cascade: deleting an employee deletes all of that employee's attendance
                    // records.
                    table.ForeignKey(
                        name: "FK_AttendanceRecords_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each row names a file for one employee by FileName. The file content is not a column
            // here, and IsActive is a separate required flag.
            migrationBuilder.CreateTable(
                name: "Documents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Documents", x => x.Id);
                    // Cascade: an employee's document rows are deleted with the employee. Any file
                    // that FileName names lies outside the database and is not touched by that
                    // delete.
                    table.ForeignKey(
                        name: "FK_Documents_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // EntitledDays, CarriedForwardDays, UsedDays and PendingDays are separate stored
            // decimals with no check constraints. Negative values, or used days above the
            // entitlement, are accepted by the database. No unique index limits rows to one per
            // employee, LeaveType and Year.
            migrationBuilder.CreateTable(
                name: "LeaveEntitlements",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    LeaveType = table.Column<int>(type: "INTEGER", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    EntitledDays = table.Column<decimal>(type: "TEXT", nullable: false),
                    CarriedForwardDays = table.Column<decimal>(type: "TEXT", nullable: false),
                    UsedDays = table.Column<decimal>(type: "TEXT", nullable: false),
                    PendingDays = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LeaveEntitlements", x => x.Id);
                    // Cascade: entitlements are deleted with their employee.
                    table.ForeignKey(
                        name: "FK_LeaveEntitlements_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // An entry holds one employee's pay breakdown for one run, with every amount stored.
            // GrossPay, TotalCpf, TotalDeductions and NetPay are not derived by the database from
            // the other columns, so changing one amount leaves the totals as they were until they
            // are rewritten. PayslipGenerated and PayslipFilePath are independent columns.
            migrationBuilder.CreateTable(
                name: "PayrollEntries",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    PayrollRunId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    BasicSalary = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFixedAllowances = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalVariableAllowances = table.Column<decimal>(type: "TEXT", nullable: false),
                    OvertimeHours = table.Column<decimal>(type: "TEXT", nullable: false),
                    OvertimeAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    BonusAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    CommissionAmount = table.Column<decimal>(type: "TEXT", nullable: false),
                    OrdinaryWage = table.Column<decimal>(type: "TEXT", nullable: false),
                    AdditionalWage = table.Column<decimal>(type: "TEXT", nullable: false),
                    GrossPay = table.Column<decimal>(type: "TEXT", nullable: false),
                    EmployeeCpf = table.Column<decimal>(type: "TEXT", nullable: false),
                    EmployerCpf = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalCpf = table.Column<decimal>(type: "TEXT", nullable: false),
                    Sdl = table.Column<decimal>(type: "TEXT", nullable: false),
                    SelfHelpGroupContribution = table.Column<decimal>(type: "TEXT", nullable: false),
                    SelfHelpGroupType = table.Column<string>(type: "TEXT", nullable: true),
                    OtherDeductions = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalDeductions = table.Column<decimal>(type: "TEXT", nullable: false),
                    NetPay = table.Column<decimal>(type: "TEXT", nullable: false),
                    PayslipGenerated = table.Column<bool>(type: "INTEGER", nullable: false),
                    PayslipFilePath = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PayrollEntries", x => x.Id);
                    // Cascade from Employees: deleting an employee deletes that employee's entries
                    // in every run, and through the next key their lines. The runs' stored totals
                    // and EmployeeCount stay as they were.
                    table.ForeignKey(
                        name: "FK_PayrollEntries_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from PayrollRuns: deleting a run deletes all its entries. An entry
                    // thus has two cascading parents, and removing either one removes it.
                    table.ForeignKey(
                        name: "FK_PayrollEntries_PayrollRuns_PayrollRunId",
                        column: x => x.PayrollRunId,
                        principalTable: "PayrollRuns",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each component has an Amount and an effective date range. EffectiveTo is nullable,
            // so a component can have no end date, and the schema does not stop overlapping ranges
            // for the same employee and ComponentName.
            migrationBuilder.CreateTable(
                name: "SalaryComponents",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CompanyId = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<int>(type: "INTEGER", nullable: false),
                    ComponentType = table.Column<int>(type: "INTEGER", nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    EffectiveFrom = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EffectiveTo = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SalaryComponents", x => x.Id);
                    // Cascade: an employee's salary components are deleted with the employee.
                    table.ForeignKey(
                        name: "FK_SalaryComponents_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Lines have no CompanyId column, unlike the other payroll tables, so they belong to a
            // company only through PayrollEntryId. SortOrder is a plain integer and is not unique
            // within an entry, so two lines may share a value.
            migrationBuilder.CreateTable(
                name: "PayrollEntryLines",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    PayrollEntryId = table.Column<int>(type: "INTEGER", nullable: false),
                    LineType = table.Column<string>(type: "TEXT", nullable: false),
                    ComponentName = table.Column<string>(type: "TEXT", nullable: false),
                    Amount = table.Column<decimal>(type: "TEXT", nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PayrollEntryLines", x => x.Id);
                    // Cascade: lines are deleted with their entry, and so also when that entry's
                    // run or employee is deleted.
                    table.ForeignKey(
                        name: "FK_PayrollEntryLines_PayrollEntries_PayrollEntryId",
                        column: x => x.PayrollEntryId,
                        principalTable: "PayrollEntries",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign-key columns on its own, so each child key gets an
            // index here. Each one serves lookups by parent and the search for child rows that a
            // cascading or NO ACTION delete of the parent performs.
            migrationBuilder.CreateIndex(
                name: "IX_AttendanceRecords_EmployeeId",
                table: "AttendanceRecords",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_Documents_EmployeeId",
                table: "Documents",
                column: "EmployeeId");

            // Lets a department delete find the employees still pointing at it, which the NO
            // ACTION key must check.
            migrationBuilder.CreateIndex(
                name: "IX_Employees_DepartmentId",
                table: "Employees",
                column: "DepartmentId");

            migrationBuilder.CreateIndex(
                name: "IX_LeaveEntitlements_EmployeeId",
                table: "LeaveEntitlements",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_PayrollEntries_EmployeeId",
                table: "PayrollEntries",
                column: "EmployeeId");

            // Together with the employee index above, both cascading parents of PayrollEntries
            // have an index behind them.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollEntries_PayrollRunId",
                table: "PayrollEntries",
                column: "PayrollRunId");

            // Serves loading an entry's lines and the cascade from PayrollEntries.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollEntryLines_PayrollEntryId",
                table: "PayrollEntryLines",
                column: "PayrollEntryId");

            migrationBuilder.CreateIndex(
                name: "IX_SalaryComponents_EmployeeId",
                table: "SalaryComponents",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_UserCompanies_CompanyId",
                table: "UserCompanies",
                column: "CompanyId");

            // Both sides of UserCompanies are indexed, so a lookup starting from either a user or
            // a company can use an index.
            migrationBuilder.CreateIndex(
                name: "IX_UserCompanies_UserId",
                table: "UserCompanies",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops tables in an order that removes each table before any table it references.
            // First go the tables that nothing references, then UserCompanies and PayrollEntries,
            // and last the principals Companies, Users, Employees, PayrollRuns and Departments.
            migrationBuilder.DropTable(
                name: "AttendanceRecords");

            migrationBuilder.DropTable(
                name: "CompanySettings");

            migrationBuilder.DropTable(
                name: "Documents");

            migrationBuilder.DropTable(
                name: "LeaveEntitlements");

            migrationBuilder.DropTable(
                name: "LeaveRequests");

            migrationBuilder.DropTable(
                name: "Notifications");

            // PayrollEntryLines goes before PayrollEntries, which its foreign key references.
            migrationBuilder.DropTable(
                name: "PayrollEntryLines");

            migrationBuilder.DropTable(
                name: "PublicHolidays");

            migrationBuilder.DropTable(
                name: "SalaryComponents");

            migrationBuilder.DropTable(
                name: "TaxForms");

            // UserCompanies has to go before both Companies and Users, because it references them.
            migrationBuilder.DropTable(
                name: "UserCompanies");

            // PayrollEntries is dropped only after its lines are gone, and before both Employees
            // and PayrollRuns.
            migrationBuilder.DropTable(
                name: "PayrollEntries");

            migrationBuilder.DropTable(
                name: "Companies");

            migrationBuilder.DropTable(
                name: "Users");

            // Employees comes after every table holding an EmployeeId foreign key, and before
            // Departments, which it references.
            migrationBuilder.DropTable(
                name: "Employees");

            migrationBuilder.DropTable(
                name: "PayrollRuns");

            // Departments is last because Employees referenced it. Dropping tables deletes all
            // their rows, so running Down discards the data along with the schema.
            migrationBuilder.DropTable(
                name: "Departments");
        }
    }
}
