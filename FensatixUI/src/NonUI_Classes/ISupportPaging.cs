namespace FensatixUI.NonUI_Classes;

/// <summary>
/// A page that shows its rows one page at a time. Pages start at 1. TotalPages is decimal because
/// it is the ceiling of a decimal division of the row count by PageSize.
/// </summary>
public interface ISupportPaging
{
    int PageSize { get; set; }

    int PageNumber { get; set; }

    decimal TotalPages { get; set; }

    /// <summary>
    /// Loads the given page; a number outside 1..TotalPages leaves the page as it is.
    /// </summary>
    Task GotoPageAsync(int newPageNumber);
}
