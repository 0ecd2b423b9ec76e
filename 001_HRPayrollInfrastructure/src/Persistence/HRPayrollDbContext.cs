/*
 * Maps the HR and payroll entities onto the database through Entity Framework Core and limits
 * every entity type that implements ICompanyOwned to one company. The company comes from the
 * injected ICurrentUserService. EF Core reads it again for each query and each save, so one
 * context instance follows that service's current value. OnModelCreating finds the company-owned
 * types and installs a filter on each through FilterOnCompany. Both SaveChanges overrides run
 * AssignCompany before handing over to the base save.
 */
using HRPayroll.Application.Common.Interfaces;
using HRPayroll.Domain.Entities;
using HRPayroll.Domain.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Quaverix.AppBridge;

namespace HRPayroll.Infrastructure.Persistence;

/// <summary>
/// Company-owned rows are filtered on the current company (no company, no rows), and an added one
/// without a CompanyId gets the current company's on save.
/// </summary>
public class HRPayrollDbContext : DbContext
{
    /// <summary>
    /// Optional, so the context can be built from options alone. When it is null, CurrentCompanyId
    /// is null, queries on company-owned types return nothing and saves assign no company.
    /// </summary>
    private readonly ICurrentUserService? _currentUser;

    public HRPayrollDbContext(DbContextOptions<HRPayrollDbContext> options, ICurrentUserService? currentUser = null)
        : base(options)
    {
        _currentUser = currentUser;
    }

    private int? CurrentCompanyId => _currentUser?.CompanyId;

    public DbSet<Company> Companies => Set<Company>();
    public DbSet<CompanySetting> CompanySettings => Set<CompanySetting>();
    public DbSet<User> Users => Set<User>();
    public DbSet<UserCompany> UserCompanies => Set<UserCompany>();
    public DbSet<Department> Departments => Set<Department>();
    public DbSet<Employee> Employees => Set<Employee>();
    public DbSet<SalaryComponent> SalaryComponents => Set<SalaryComponent>();
    public DbSet<HrDocument> HrDocuments => Set<HrDocument>();
    public DbSet<LeaveEntitlement> LeaveEntitlements => Set<LeaveEntitlement>();
    public DbSet<LeaveRequest> LeaveRequests => Set<LeaveRequest>();
    public DbSet<PayrollRun> PayrollRuns => Set<PayrollRun>();
    public DbSet<PayrollEntry> PayrollEntries => Set<PayrollEntry>();
    public DbSet<PayrollEntryLine> PayrollEntryLines => Set<PayrollEntryLine>();
    public DbSet<PublicHoliday> PublicHolidays => Set<PublicHoliday>();
    public DbSet<Notification> Notifications => Set<Notification>();
    public DbSet<TaxForm> TaxForms => Set<TaxForm>();
    public DbSet<AttendanceRecord> AttendanceRecords => Set<AttendanceRecord>();
    public DbSet<IntegrationEvent> IntegrationEvents => Set<IntegrationEvent>();

    /// <summary>
    /// Migrations carry no model snapshot, so the pending-changes check has nothing to compare.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<HrDocument>().ToTable("HrDocuments");
        // The seeder creates this queue table with its own SQL.
        modelBuilder.Entity<IntegrationEvent>().ToTable("_IntegrationEvents", t => t.ExcludeFromMigrations());

        // Reflection is needed because HasQueryFilter takes a typed lambda. Each CLR type
        // implementing ICompanyOwned closes the private generic FilterOnCompany, which is looked
        // up through nameof so a rename stays in step.
        foreach (var type in modelBuilder.Model.GetEntityTypes().Select(t => t.ClrType).Where(typeof(ICompanyOwned).IsAssignableFrom))
        {
            GetType().GetMethod(nameof(FilterOnCompany), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .MakeGenericMethod(type).Invoke(this, [modelBuilder]);
        }
    }

    /// <summary>
    /// The lambda reads CurrentCompanyId through the context. EF Core evaluates that member per
    /// query on the running instance, not once when the cached model is built.
    /// </summary>
    private void FilterOnCompany<T>(ModelBuilder modelBuilder) where T : class, ICompanyOwned
        => modelBuilder.Entity<T>().HasQueryFilter(e => e.CompanyId == CurrentCompanyId);

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        AssignCompany();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        AssignCompany();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    private void AssignCompany()
    {
        // With company 7 current, a new row with CompanyId 0 is saved with 7. One added with
        // CompanyId 3 keeps 3 and is then hidden from company 7's queries. With no company,
        // nothing changes.
        if (CurrentCompanyId is not { } companyId) return;
        foreach (var entry in ChangeTracker.Entries<ICompanyOwned>())
        {
            if (entry.State == EntityState.Added && entry.Entity.CompanyId == 0)
                entry.Entity.CompanyId = companyId;
        }
    }
}
