/*
 * Immutable record describing a claim and its line items, with status kept as the ClaimStatus
 * enum.
 */
using HRPayroll.Domain.Enums;
using HRPayroll.Domain.Entities;

namespace HRPayroll.Application.DTOs;

public record ClaimDto(
    int Id,
    string ClaimNumber,
    DateTime ClaimDate,
    decimal TotalAmount,
    ClaimStatus Status,
    string EmployeeName,
    List<ClaimItemDto> Items
);
