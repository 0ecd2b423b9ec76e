/*
 * Names the three states of a claim: pending, approved, rejected.
 */
namespace HRPayroll.Domain.Enums;

public enum ClaimStatus
{
    Pending,
    Approved,
    Rejected
}
