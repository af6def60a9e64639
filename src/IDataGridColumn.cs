/*
 * Requires two parameterless column hooks, one for the start of filtering and one for its end.
 */
namespace Privivan.Blazor.Components
{
    public interface IDataGridColumn
    {
        void OnFilterStart();
        void OnFilterEnd();
    }
}
