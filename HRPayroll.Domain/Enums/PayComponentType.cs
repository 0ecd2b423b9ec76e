/*
 * Names the salary component kinds: basic salary, allowances and deductions.
 */
namespace HRPayroll.Domain.Enums;

public enum PayComponentType
{
    BasicSalary,
    FixedAllowance,
    VariableAllowance,
    Deduction
}
