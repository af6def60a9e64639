namespace Privivan.Blazor.Components;

/// <summary>
/// Passed to filter lookups so a long search can stop when the term changes.
/// </summary>
public class SearchObject
{
    /// <summary>
    /// The search term entered by a user in a filter box
    /// </summary>
    public string SearchTerm { get; set; }

    /// <summary>
    /// An instance of a Cancellation Token that the consuming method should use to determine if any long-running computations should be cancelled.
    /// </summary>
    public CancellationToken CancellationToken { get; set; }
}
