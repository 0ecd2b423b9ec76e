/*
 * A user account as passed out of the application layer, with its role kept as the enum.
 */
using HRPayroll.Domain.Enums;

namespace HRPayroll.Application.DTOs;

public record UserDto(int Id, string Email, string PhoneNumber, string FullName, UserRole Role, bool IsActive);
