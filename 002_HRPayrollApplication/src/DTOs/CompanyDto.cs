namespace HRPayroll.Application.DTOs;

/// <summary>
/// IsDefault marks the user's default company, or the current one in a company list.
/// </summary>
public record CompanyDto(int Id, string Name, string? Uen, bool IsDefault);
