/*
 * Test model whose Name and Age the grid tests filter and show.
 */
namespace Privivan.Blazor.Components.DataGrid.Tests;

public class Person
{
    public string Name { get; set; }
    public int Age { get; set; }
}
