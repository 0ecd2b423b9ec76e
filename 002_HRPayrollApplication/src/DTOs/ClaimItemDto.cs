/*
 * One claim line: what it is for and its amount.
 */
namespace HRPayroll.Application.DTOs;

public record ClaimItemDto(string Description, decimal Amount);
