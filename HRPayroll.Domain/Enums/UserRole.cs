/*
 * Names the two user roles: Admin and Employee.
 */
namespace HRPayroll.Domain.Enums;

public enum UserRole
{
    Admin,
    Employee
}
