/*
 * A notification for one company with a title, message, category, optional due date and creation
 * time. Its read and dismissed flags are separate and both false at creation.
 */
using HRPayroll.Domain.Interfaces;

namespace HRPayroll.Domain.Entities;

public class Notification : IEntity, ICompanyOwned
{
    public int Id { get; set; }
    public int CompanyId { get; set; }
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public string Category { get; set; } = "";
    public DateTime? DueDate { get; set; }
    public bool IsRead { get; set; }
    public bool IsDismissed { get; set; }
    public DateTime CreatedAt { get; set; }
}
