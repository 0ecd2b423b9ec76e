namespace HRPayroll.Domain.Enums;

/// <summary>
/// Names the payroll run states, from Draft through Paid, plus Cancelled.
/// </summary>
public enum PayrollStatus
{
    Draft,
    Calculated,
    Reviewed,
    Finalized,
    Paid,
    Cancelled
}
