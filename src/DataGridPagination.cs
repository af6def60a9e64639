/*
 * Renders page navigation for a grid: previous and next buttons, one entry per page, and ellipses
 * standing in for runs of pages outside a window around the current page. Every parameter set
 * recomputes the page count from ItemsCount and ItemsPerPage. Every page change goes through
 * Select, which updates PageNumber and raises PageChanged. The cascaded options supply the button
 * labels and a fallback window size, and their pagination handle is pointed at GoToPage from
 * initialization until Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Privivan.Blazor.Components;
public class DataGridPagination : ComponentBase, IDisposable
{
    /// <summary>
    /// Stays 0 until parameters are first set; with 0 or 1 pages nothing is rendered.
    /// </summary>
    private int pageCount = 0;

    [CascadingParameter]
    public DataGridOptions Options { get; set; }

    /// <summary>
    /// The total number of items to paginate
    /// </summary>
    [Parameter]
    public int ItemsCount { get; set; }

    /// <summary>
    /// The maximum number of items to show in the DataGrid
    /// </summary>
    [Parameter]
    public int ItemsPerPage { get; set; }

    /// <summary>
    /// The current page number
    /// </summary>
    [Parameter]
    public int PageNumber { get; set; }

    /// <summary>
    /// Callback for when the page changes
    /// </summary>
    [Parameter]
    public EventCallback<int> PageChanged { get; set; }

    /// <summary>
    /// Maximum number of pagination elements
    /// </summary>
    [Parameter]
    public int MaxPaginationElement{ get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        if (Options != null)
        {
            Options.PaginationHandle.GoToPageHandle += GoToPage;

            // An explicit parameter wins over the options; zero in both means no window, so every
            // page is listed.
            if (MaxPaginationElement == 0)
            {
                if (Options.MaxPaginationElement != 0)
                    MaxPaginationElement = Options.MaxPaginationElement;
            }
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Ceiling division: 45 items at 10 per page gives 4 remainder 5, so 5 pages. An
        // ItemsPerPage of 0 makes DivRem throw DivideByZeroException.
        pageCount = Math.DivRem(ItemsCount, ItemsPerPage, out int remain);

        if (remain > 0)
        {
            pageCount += 1;
        }

        // With no items PageNumber is left untouched.
        if (pageCount > 0)
        {
            // Clamps a page the list no longer has: on page 5 when the count drops to 3 pages, it
            // moves to 3 and raises PageChanged. A PageNumber below 1 is not corrected.
            if (PageNumber > pageCount)
            {
                PageNumber = pageCount;

                await Select(PageNumber);
            }
        }
    }

    /// <summary>
    /// The options may outlive this component, so their handle lets go of it.
    /// </summary>
    public void Dispose()
    {
        if (Options != null)
            Options.PaginationHandle.GoToPageHandle -= GoToPage;
    }

    public async Task GoToPage(int number)
    {
        // Out-of-range numbers are ignored, and with pageCount 0 that is every number.
        if (number< 1 || number>pageCount) return;

        await Select(number);
    }

    /// <summary>
    /// The local PageNumber is set first, so the next render marks the new entry even when no
    /// parent handles PageChanged.
    /// </summary>
    private async Task Select(int number)
    {
        PageNumber = number;

        if (PageChanged.HasDelegate)
        {
            await PageChanged.InvokeAsync(PageNumber);
        }
    }

    private async Task GoNext()
    {
        if (PageNumber < pageCount)
        {
            // The increment already changes PageNumber, and Select then sets the same value again.
            await Select(++PageNumber);
        }
    }

    private async Task GoPrevious()
    {
        if (PageNumber > 1)
        {
            await Select(--PageNumber);
        }
    }

    private int PreviousTripleDotStartIndex()
    {
        if (MaxPaginationElement == 0) return -1;

        // For example, a maximum of 5 gives a half window of 2; 4 is rounded up to 5 first, so it
        // gives 2 as well.
        int halfWindow = (ToOdd(MaxPaginationElement) - 1) / 2;

        // The leading ellipsis always takes slot 2, so page 1 stays visible. It appears once the
        // window would start past page 2, so that it stands for at least page 2.
        if (PageNumber - halfWindow > 2)
        {
            return 2;
        }

        return -1;
    }

    /// <summary>
    /// This is the exclusive upper bound of the hidden run, which is the window's first page. In
    /// the middle it is PageNumber - halfWindow: 20 pages, a maximum of 5 and page 10 give 8. Near
    /// the end the window is pinned to the last MaxPaginationElement pages, so page 19 gives 20 - 5
    /// + 1 = 16.
    /// </summary>
    private int PreviousTripleDotEndIndex()
    {
        if (MaxPaginationElement == 0) return -1;

        int halfWindow = (ToOdd(MaxPaginationElement) - 1) / 2;

        if (PageNumber > halfWindow)
        {
            if (pageCount - PageNumber < MaxPaginationElement - halfWindow)
            {
                return pageCount - MaxPaginationElement + 1;
            }
            else
            {
                return PageNumber - halfWindow;
            }
        }

        return -1;
    }



    private int NextTripleDotStartIndex()
    {
        if (MaxPaginationElement == 0) return -1;

        int halfWindow = (ToOdd(MaxPaginationElement) - 1) / 2;

        // The trailing ellipsis appears only when a page lies between the window and the last
        // page; it sits right after the window, which near the start is the first
        // MaxPaginationElement pages.
        if (pageCount - PageNumber > halfWindow + 1)
        {
            // With a maximum of 5, page 2 gives slot 6, after pages 1 to 5. Page 10 gives 10 + 2 +
            // 1 = 13, after the window 8 to 12.
            if (MaxPaginationElement - halfWindow + 1 > PageNumber)
            {
                return MaxPaginationElement + 1;
            }
            else
            {
                return PageNumber + halfWindow + 1;
            }
        }

        return -1;
    }

    private int NextTripleDotEndIndex()
    {
        if (MaxPaginationElement == 0) return -1;

        int halfWindow = (ToOdd(MaxPaginationElement) - 1) / 2;

        // The bound is the last page itself, so the last page is always rendered.
        if (pageCount - PageNumber > halfWindow)
        {
            return pageCount;
        }

        return -1;
    }

    /// <summary>
    /// 4 becomes 5 and 5 stays 5, so the window is centred on the current page.
    /// </summary>
    private static int ToOdd(int number)
    {
        if ((number & 1) == 0)
        {
            return number + 1;
        }
        return number;
    }

    /// <summary>
    /// Hides only indexes strictly between a start and its end. The start slot renders as dots and
    /// the end as a page, so 20 pages, a maximum of 5 and page 10 render 1 ... 8 9 10 11 12 ... 20.
    /// </summary>
    private static bool CanShowEntry(int currentIndex,int previousStartIndex,int previousEndIndex,int nextStartIndex,int nextEndIndex)
    {
        bool previousOmitted = currentIndex > previousStartIndex && currentIndex < previousEndIndex && previousStartIndex != -1;
        bool nextOmitted = currentIndex > nextStartIndex && currentIndex < nextEndIndex && nextStartIndex != -1;

        return !(previousOmitted || nextOmitted);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (pageCount > 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "pagination");

            __builder.OpenElement(2, "div");
            // Disabled is only a class; the click still reaches GoPrevious, which checks the bound
            // itself.
            __builder.AddAttribute(3, "class", "entry prev" + (PageNumber <= 1 ? " disabled" : string.Empty));
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoPrevious));
            // The labels are inserted as raw markup, not as encoded text.
            __builder.AddContent(5, (MarkupString)Options.PreviousPageLabel);
            __builder.CloseElement();

            // End indexes are computed only when their start exists. All four stay -1 when
            // MaxPaginationElement is 0, so every page renders.
            int tdStart = PreviousTripleDotStartIndex();
            int tdEnd = -1;

            if (tdStart != -1)
            {
                tdEnd = PreviousTripleDotEndIndex();
            }

            int ntdStart = NextTripleDotStartIndex();
            int ntdEnd = -1;

            if (ntdStart != -1)
            {
                ntdEnd = NextTripleDotEndIndex();
            }

            for (int i = 1; i <= pageCount; i++)
            {
                // A per-iteration copy: a for loop shares i across iterations, so a lambda
                // capturing i would select pageCount + 1 on every entry.
                int counter = i;

                // A dot slot replaces the page entry at that index.
                if (tdStart != -1 && counter == tdStart)
                {
                    __builder.AddMarkupContent(6, "<div class=\"entry dots\">...</div>");
                }
                else if (ntdStart != -1 && counter == ntdStart)
                {
                    __builder.AddMarkupContent(7, "<div class=\"entry dots\">...</div>");
                }
                else if (CanShowEntry(counter, tdStart, tdEnd, ntdStart, ntdEnd))
                {
                    __builder.OpenElement(8, "div");
                    __builder.AddAttribute(9, "class", "entry" + (i == PageNumber ? " selected" : string.Empty));
                    __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(counter)));
                    __builder.AddContent(11, i);
                    __builder.CloseElement();
                }
            }

            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "entry next" + (PageNumber >= pageCount ? " disabled" : string.Empty));
            __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoNext));
            __builder.AddContent(15, (MarkupString)Options.NextPageLabel);
            __builder.CloseElement();

            __builder.CloseElement();
        }
    }
}
