/*
 * Tests the grid's search, advanced and pagination filters on a master–detail lookup, along with
 * parsing text by column type and moving a list item up. Data builds the lookup with one array of
 * detail people per master. Shape flattens any result into master names mapped to detail names, so
 * the assertions compare plain strings.
 */
using System.Linq.Expressions;
using Privivan.Blazor.Components.Extensions;
using Privivan.Blazor.Components.Filters;
using Xunit;

namespace Privivan.Blazor.Components.DataGrid.Tests;

public class RuleTests
{
    private static readonly Person Anne = new() { Name = "Anne", Age = 50 };
    private static readonly Person Andre = new() { Name = "André", Age = 20 };
    private static readonly Person Alice = new() { Name = "Alice", Age = 35 };
    private static readonly Person Bruno = new() { Name = "Bruno", Age = 40 };
    private static readonly Person Bea = new() { Name = "Béa", Age = 10 };
    private static readonly Person Carl = new() { Name = "Carl", Age = 30 };

    // Anne has the details André and Alice, Bruno has Béa, Carl has none.
    private static ILookup<Person, IEnumerable<Person>> Data() =>
        new[] { Anne, Bruno, Carl }.ToLookup<Person, Person, IEnumerable<Person>>(p => p, p => p == Anne ? new[] { Andre, Alice } : p == Bruno ? new[] { Bea } : Array.Empty<Person>());

    private static Dictionary<string, string[]> Shape(ILookup<Person, IEnumerable<Person>> lookup) =>
        lookup.ToDictionary(g => g.Key.Name, g => g.SelectMany(d => d).Select(d => d.Name).ToArray());

    [Fact]
    public void Search_keeps_a_matching_master_whole_and_only_the_matching_details_of_the_others()
    {
        // Neither query word matches a master here, so Anne and Bruno stay only through André and
        // Béa, and Carl is dropped.
        var result = Shape(new SearchFilter<Person>().Filter(Data(), "andre bea"));

        Assert.Equal(new[] { "Anne", "Bruno" }, result.Keys);
        Assert.Equal(new[] { "André" }, result["Anne"]);
        Assert.Equal(new[] { "Béa" }, result["Bruno"]);

        // ANNE matches the master despite its case, so both details stay; andré below matches
        // André only, since accents are ignored either way.
        Assert.Equal(new[] { "André", "Alice" }, Shape(new SearchFilter<Person>().Filter(Data(), "ANNE"))["Anne"]);
        Assert.Equal(new[] { "André" }, Shape(new SearchFilter<Person>().Filter(Data(), "andré"))["Anne"]);
        var data = Data();
        // An empty query hands back the very same lookup instance.
        Assert.Same(data, new SearchFilter<Person>().Filter(data, ""));
    }

    [Fact]
    public void Advanced_filter_applies_the_rule_to_masters_and_details()
    {
        var parameter = Expression.Parameter(typeof(Person), "p");
        // Builds p => p.Age > 32 by hand, then passes it with its parameter as a tuple.
        Expression older = Expression.GreaterThan(Expression.Property(parameter, nameof(Person.Age)), Expression.Constant(32));

        var result = Shape(new AdvancedFilter<Person>().Filter(Data(), (older, parameter)));

        // Anne matches with her detail Alice, Bruno matches without a matching detail, Carl not at all.
        Assert.Equal(new[] { "Anne", "Bruno" }, result.Keys);
        Assert.Equal(new[] { "Alice" }, result["Anne"]);
        Assert.Equal(new[] { "Béa" }, result["Bruno"]);
        // A default tuple, holding no expression, keeps all three groups.
        Assert.Equal(3, new AdvancedFilter<Person>().Filter(Data(), default((Expression, ParameterExpression))).Count);
    }

    [Fact]
    public void Pagination_takes_the_groups_of_the_page_with_their_details()
    {
        // With 2 and 3 as the middle arguments, page 1 holds the first two groups and page 2 holds
        // the remaining Carl; leaving out the page number throws.
        var page = Shape(new PaginationFilter<Person>().Filter(Data(), 2, 3, 1));
        Assert.Equal(new[] { "Anne", "Bruno" }, page.Keys);
        Assert.Equal(new[] { "André", "Alice" }, page["Anne"]);

        Assert.Equal(new[] { "Carl" }, Shape(new PaginationFilter<Person>().Filter(Data(), 2, 3, 2)).Keys);
        Assert.Throws<ArgumentException>(() => new PaginationFilter<Person>().Filter(Data(), 2, 3));
    }

    [Theory]
    [InlineData(typeof(int), "42", 42)]
    [InlineData(typeof(int), "4x", null)]
    [InlineData(typeof(byte), "300", null)]
    [InlineData(typeof(decimal), "2,5", 2.5)]
    [InlineData(typeof(bool), "true", true)]
    [InlineData(typeof(char), "ab", null)]
    [InlineData(typeof(Condition), "Between", Condition.Between)]
    [InlineData(typeof(string), "texte", "texte")]
    public void Typed_filter_text_is_parsed_to_the_column_type(Type type, string text, object expected)
    {
        var value = Utilities.GetValueChangedFromString(type, text, null);

        // InlineData can only hold constants such as the double 2.5, so the expected value is
        // converted to the column type before the boxed values are compared.
        Assert.Equal(expected == null ? null : Convert.ChangeType(expected, type), value);
    }

    [Fact]
    public void Typed_dates_follow_the_column_formats_or_the_default_ones()
    {
        // Without formats, the slash date is read day first; given formats replace that default,
        // so the same text then yields null.
        Assert.Equal(new DateTime(2024, 2, 3), Utilities.GetValueChangedFromString(typeof(DateTime), "03/02/2024", null));
        Assert.Equal(new DateTime(2024, 2, 3), Utilities.GetValueChangedFromString(typeof(DateTime), "2024-02-03", new[] { "yyyy-MM-dd" }));
        Assert.Null(Utilities.GetValueChangedFromString(typeof(DateTime), "03/02/2024", new[] { "yyyy-MM-dd" }));
    }

    [Fact]
    public void Move_up_swaps_the_item_with_the_one_before_it()
    {
        var items = new[] { "a", "b", "c", "d" };

        // c at index 2 trades places with b; moving the first item, or one not in the list, leaves
        // the order unchanged.
        Assert.Equal(new[] { "a", "c", "b", "d" }, items.MoveUp("c"));
        Assert.Equal(items, items.MoveUp("a"));
        Assert.Equal(items, items.MoveUp("z"));
    }
}
