/*
 * Lets code holding the options send a pagination component to a page; GoToPage does nothing while
 * no component has subscribed.
 */
namespace Privivan.Blazor.Components;

public class DataGridPaginationHandle
{
    public Func<int,Task> GoToPageHandle { get; set; }

    public async Task GoToPage(int number)
    {
        if (GoToPageHandle is null) return;

        await GoToPageHandle(number);
    }
}
