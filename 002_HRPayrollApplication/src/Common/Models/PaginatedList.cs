/*
 * Wraps one page of items with its page number and totals, and derives the page count and the
 * previous and next page flags.
 */
namespace HRPayroll.Application.Common.Models;

public class PaginatedList<T>
{
    public IReadOnlyList<T> Items { get; }
    public int PageNumber { get; }
    public int TotalPages { get; }
    public int TotalCount { get; }

    public PaginatedList(IReadOnlyList<T> items, int count, int pageNumber, int pageSize)
    {
        PageNumber = pageNumber;
        // Rounds up so that a partial last page still counts as a page. For example, 45 items with
        // a pageSize of 20 gives 45 / 20.0 = 2.25, which becomes 3 pages.
        TotalPages = (int)Math.Ceiling(count / (double)pageSize);
        TotalCount = count;
        Items = items;
    }

    /// <summary>
    /// Page numbers start at 1, so page 1 has no previous page.
    /// </summary>
    public bool HasPreviousPage => PageNumber > 1;
    public bool HasNextPage => PageNumber < TotalPages;
}
