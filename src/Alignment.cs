/*
 * Declares the two alignment choices, Left and Right, numbered zero and one.
 */
namespace Privivan.Blazor.Components
{
    public enum Alignment
    {
        Left,
        Right
    }
}
