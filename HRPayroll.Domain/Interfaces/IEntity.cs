namespace HRPayroll.Domain.Interfaces;

/// <summary>
/// Every stored entity is keyed by an int Id that the database generates.
/// </summary>
public interface IEntity
{
    int Id { get; set; }
}

/// <summary>
/// An entity that belongs to one company; the data context filters these rows on the current
/// company and fills CompanyId on an added row that has none.
/// </summary>
public interface ICompanyOwned
{
    int CompanyId { get; set; }
}
