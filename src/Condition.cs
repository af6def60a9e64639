/*
 * Each condition owns one bit, 1 through 512, so with Flags several can be combined into one value
 * with bitwise OR.
 */
namespace Privivan.Blazor.Components
{
    [Flags]
    public enum Condition
    {
        Equal = 1,
        LessThan = 2,
        GreaterThan = 4,
        LessThanOrEqual = 8,
        GreaterThanOrEqual = 16,
        Contains = 32,
        NotContains = 64,
        Between = 128,
        StartsWith = 256,
        EndsWith = 512
    }
}
