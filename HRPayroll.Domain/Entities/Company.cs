/*
 * A company: name, optional UEN and address, and an active flag that starts true.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class Company : IEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Uen { get; set; }
    public string? Address { get; set; }
    public bool IsActive { get; set; } = true;
}
