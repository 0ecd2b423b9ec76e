/*
 * Names the attendance states: present, late, absent, half day, on leave.
 */
namespace HRPayroll.Domain.Enums;

public enum AttendanceStatus
{
    Present,
    Late,
    Absent,
    HalfDay,
    OnLeave
}
