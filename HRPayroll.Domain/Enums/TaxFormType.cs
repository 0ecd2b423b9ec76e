/*
 * Names the three tax form kinds: IR8A, IR8S and IR21.
 */
namespace HRPayroll.Domain.Enums;

public enum TaxFormType
{
    IR8A,
    IR8S,
    IR21
}
