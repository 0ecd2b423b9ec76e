/*
 * Names the self-help groups, with None where no group applies.
 */
namespace HRPayroll.Domain.Enums;

public enum SelfHelpGroup
{
    None,
    CDAC,
    SINDA,
    MBMF,
    ECF
}
