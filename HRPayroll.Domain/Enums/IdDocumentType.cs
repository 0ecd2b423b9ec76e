/*
 * Names the identity document kinds, with Other for anything unlisted.
 */
namespace HRPayroll.Domain.Enums;

public enum IdDocumentType
{
    NricFin,
    Passport,
    NationalId,
    Other
}
