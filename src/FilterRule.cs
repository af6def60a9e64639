/*
 * Holds one filter rule: a column, a condition, a value, the value's type and its date formats.
 */
namespace Privivan.Blazor.Components;
public class FilterRule<T> where T : class
{
    public Guid Id { get; private set; } = Guid.NewGuid();
    public DataGridColumn<T> Column { get; set; }
    public Condition? Condition { get; set; }
    public object Value { get; set; }
    public Type DataType { get; set; }
    public string[] Formats { get; set; }
    /// <summary>
    /// A rule is valid only with a column, a condition and a non-null value. An empty string counts
    /// as missing, but any non-string value, even 0, passes.
    /// </summary>
    public bool IsValid
    {
        get
        {
            if (Column is null)
                return false;

            if (Condition.HasValue && Value is not null)
            {
                string? stringValue = Value as string;

                return stringValue is null || !string.IsNullOrEmpty(stringValue);
            }

            return false;
        }
    }
}
