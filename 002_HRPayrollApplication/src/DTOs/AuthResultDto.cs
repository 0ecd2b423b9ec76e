/*
 * Holds the outcome of an authentication attempt.
 */
namespace HRPayroll.Application.DTOs;

/// <summary>
/// When Companies is omitted, it is null.
/// </summary>
public record AuthResultDto(bool Success, string? ErrorMessage, UserDto? User, IReadOnlyList<CompanyDto>? Companies = null);
