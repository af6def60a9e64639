using Bunit;

namespace Privivan.Blazor.Components.DataGrid.Tests;

/// <summary>
/// What the grid tests share: the in-process JS calls answered loosely, three people, and the
/// names shown in the first cell of each body row.
/// </summary>
public abstract class GridTestContext : BunitContext
{
    protected readonly List<Person> people = new()
    {
        new Person { Name = "Zoé", Age = 31 },
        new Person { Name = "Adam", Age = 25 },
        new Person { Name = "Marc", Age = 40 },
    };

    protected GridTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected static string[] Names(IRenderedComponent<DataGrid<Person>> cut)
        => cut.FindAll(".datagrid-body .datagrid-row").Select(row => row.QuerySelector(".datagrid-cell").TextContent).ToArray();
}
