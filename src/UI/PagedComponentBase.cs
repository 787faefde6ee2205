/*
 * Base for Blazor list pages that fetch one page of TDto at a time through the subclass's
 * FillPageDataAsync and show it in an AntDesign table. PageSize and PageIndex come from the size
 * and index query parameters, and search or page changes write them back to the URL unless the
 * component is a modal dialog. OnChange turns table sort and filter events into the Sorting and
 * Filter strings, which GetJointQuerysorting hands out for the fetch. Row selection lives in a
 * RowSelectionStore that outlasts paging, and its Changed event re-renders the component. Loads
 * start from OnParametersSetAsync once interactive, or after a render that left no page loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using AntDesign;
using AntDesign.TableModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Validation;

namespace Oblalix.Web.UI;

public abstract class PagedComponentBase<TService, TDto, TKey>
    : AppComponentBase<TService>
    where TService : IApplicationService
    where TDto : class, IEntityDto<TKey>
{
    /// <summary>
    /// Bound from the "size" query parameter; 0 means unset, and LoadDataAsync then uses 8.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "size")]
    public int PageSize { get; set; }

    /// <summary>
    /// One-based page number from the "index" query parameter; 0 becomes 1 on load.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "index")]
    public int PageIndex { get; set; }

    /// <summary>
    /// Predicate text built by OnChange, for example "(Name.Contains(\"ab\"))"; null or blank means
    /// no filter.
    /// </summary>
    protected string? Filter { get; set; }

    [Parameter]
    public string? Keyword { get; set; }

    /// <summary>
    /// Order text such as "Name asc, Age desc"; empty means no table sort.
    /// </summary>
    protected string? Sorting { get; set; }

    /// <summary>
    /// Keeps checked rows by key across page loads, so a selection survives moving to another page.
    /// </summary>
    protected RowSelectionStore<TDto, TKey> SelectionStore { get; } = new();

    /// <summary>
    /// When true, paging and search reload without touching the browser URL.
    /// </summary>
    protected bool IsModalDialog { get; set; }

    protected PagedResultDto<TDto>? Result { get; set; }

    protected int SelectedCount => SelectionStore.Count;

    protected IEnumerable<TDto>? SelectedRows
    {
        get => SelectionStore.Items;
        // Assigning only updates the current page's part of the selection; see ReconcileSelection.
        set => ReconcileSelection(value);
    }

    protected bool IsRowSelected => SelectedCount > 0;

    /// <summary>
    /// Each row of Result.Items stays selected if it is in the given set and is dropped otherwise,
    /// with membership decided by the DTO's own equality. Entries from other pages are left alone.
    /// A null set counts as empty and unchecks every row on the page. With no page loaded nothing
    /// changes.
    /// </summary>
    private void ReconcileSelection(IEnumerable<TDto>? rows)
    {
        if (Result?.Items is null)
        {
            return;
        }

        var visible = rows?.ToHashSet() ?? [];
        SelectionStore.ReconcilePage(Result.Items, visible.Contains);
    }

    /// <summary>
    /// The re-render goes through InvokeAsync so it runs on the component's dispatcher; the
    /// returned task is not awaited.
    /// </summary>
    private void OnSelectionStoreChanged() => _ = InvokeAsync(StateHasChanged);

    protected int[] PageSizeItems { get; set; } = [10, 20, 50, 100, 200];

    protected bool IsDeleteButtonDisabled => !IsRowSelected;

    /// <summary>
    /// True before the first load and when the loaded page has no rows.
    /// </summary>
    protected bool IsZeroItem => Result is null || !Result.Items.Any();

    protected bool BorderVisibility { get; set; } = true;

    protected TableSize TableSize { get; set; }

    protected bool EnableVirtualization { get; set; } = false;

    protected bool IsHiddenColumn { get; set; } = true;

    protected virtual string? TableMinWidth => null;

    protected bool ShowAdvancedFilters { get; set; } = false;

    /// <summary>
    /// Uses the total row count, or 0 before any load.
    /// </summary>
    protected string TotalText => string.Format(L["Paged:TotalText"]!, Result?.TotalCount ?? 0);

    /// <summary>
    /// Number of list columns at each breakpoint, from 1 on extra-small up to 7 on the widest
    /// screens, with a gutter of 16.
    /// </summary>
    protected ListGridType DefaultResponsiveGrid = new()
    {
        Gutter = 16,
        Xs = 1,
        Sm = 2,
        Md = 4,
        Lg = 5,
        Xl = 6,
        Xxl = 7
    };

    protected ListGridType LargeResponsiveGrid = new()
    {
        Gutter = 16,
        Xs = 1,
        Sm = 2,
        Md = 4,
        Lg = 4,
        Xl = 5,
        Xxl = 5
    };

    protected Dictionary<string, bool> IsEnabledData { get; set; } = [];
    protected Type ItemType { get; set; } = typeof(TDto);
    /// <summary>
    /// Lets OnChange ignore the table's first change event.
    /// </summary>
    private bool _isTableFirstChange = true;
    protected bool? IsEnabled { get; set; }

    protected PagedComponentBase()
    {
        SelectionStore.Changed += OnSelectionStoreChanged;
    }

    public override async ValueTask DisposeAsync()
    {
        // Unsubscribing first means the store can no longer call StateHasChanged on a disposed
        // component.
        SelectionStore.Changed -= OnSelectionStoreChanged;
        await base.DisposeAsync();
    }

    public string RandomPresetColor()
    {
        // Picks a number from 0 up to, but not including, the count of PresetColor members and
        // returns the name of the member with that value, or an empty string if none has it.
        var index = new Random().Next(0, Enum.GetValues(typeof(PresetColor)).Length);
        return Enum.GetName(typeof(PresetColor), index) ?? string.Empty;
    }

    protected virtual bool EnableRowActivation => false;

    protected virtual Task ActivateRowAsync(TDto row) => Task.CompletedTask;

    /// <summary>
    /// Gives each table row an onclick handler bound to its own DTO.
    /// </summary>
    protected Dictionary<string, object> BuildRowAttributes(RowData<TDto> row)
    {
        return new Dictionary<string, object>
        {
            ["onclick"] = EventCallback.Factory.Create<MouseEventArgs>(
                    this,
                    e => HandleRowClickAsync(e, row.Data))
        };
    }

    /// <summary>
    /// Plain clicks do nothing. A Ctrl or Cmd click calls ActivateRowAsync, and only when a
    /// subclass turns EnableRowActivation on.
    /// </summary>
    private async Task HandleRowClickAsync(MouseEventArgs e, TDto row)
    {
        if (!EnableRowActivation)
        {
            return;
        }

        if (!e.CtrlKey && !e.MetaKey)
        {
            return;
        }

        await ActivateRowAsync(row);
    }

    /// <summary>
    /// 初始化页面
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        PageTitle = $"{SubTitle}-{LayoutState.AppTitle}";

        // Two labelled entries mapping to true and false. Add throws if a label is already
        // present.
        IsEnabledData.Add("启用", true);
        IsEnabledData.Add("禁用", false);

        await base.OnInitializedAsync();

        // "Small" and "Middle" pick those sizes. Any other text, or no setting, gives the default
        // size.
        var tableSize = await SettingProvider.GetOrNullAsync("App.TableStyle.TableSize");
        TableSize = tableSize switch
        {
            "Small" => TableSize.Small,
            "Middle" => TableSize.Middle,
            _ => TableSize.Default
        };

        var tableBordered = await SettingProvider.GetOrNullAsync("App.TableStyle.Bordered");
        // A blank setting keeps the default of true. Any other value goes to Convert.ToBoolean,
        // which accepts only true or false in any case.
        if (!string.IsNullOrWhiteSpace(tableBordered))
        {
            BorderVisibility = Convert.ToBoolean(tableBordered);
        }
    }

    protected async override Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // Nothing loads before the component is interactive. OnAfterRenderAsync covers a page that
        // is still empty after rendering.
        if (!IsInteractive)
        {
            return;
        }

        await LoadDataIfNeededAsync(() => LoadDataAsync(), true);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        // Runs only while no page is loaded and _loadingLock is not set, so later renders don't
        // reload.
        if (Result is not null || _loadingLock)
        {
            return;
        }

        await LoadDataIfNeededAsync(() => LoadDataAsync(), true, true, false);
        // Renders again with the data just loaded.
        StateHasChanged();
    }

    protected Task RefreshAsync() => LoadDataIfNeededAsync(() => LoadDataAsync());

    protected async Task LoadDataAsync(bool showLoading = true)
    {
        if (PageSize == 0)
        {
            PageSize = 8;
        }

        if (PageIndex == 0)
        {
            PageIndex = 1;
        }

        if (showLoading)
        {
            IsLoading = true;
        }

        Result = await FillPageDataAsync();
        // Steps back when the requested page starts exactly at the end of the data. With PageSize
        // 10, PageIndex 3 and TotalCount 20 (for example after rows were deleted), page 3 is
        // empty, so PageIndex becomes 2 and the load repeats.
        if (Result.TotalCount != 0 && Result.TotalCount == PageSize * (PageIndex - 1))
        {
            PageIndex -= 1;
            // The recursive call keeps IsLoading set until a page that isn't past the end has been
            // loaded.
            await LoadDataAsync(showLoading);
        }
        else
        {
            if (showLoading)
            {
                IsLoading = false;
            }

            await InvokeAsync(StateHasChanged);
        }
    }

    protected async Task SearchDataAsync()
    {
        // A new search starts from page 1 with nothing selected.
        SelectionStore.Reset();
        PageIndex = 1;
        if (!IsModalDialog)
        {
            // Writes size and index into the query string. The false argument keeps navigation
            // client-side, with no full page reload.
            var newUrl = NavManager.GetUriWithQueryParameters(new Dictionary<string, object?>
            {
                ["size"] = PageSize,
                ["index"] = PageIndex
            });
            NavManager.NavigateTo(newUrl, false);
            await LoadDataIfNeededAsync(() => LoadDataAsync());
        }
        else
        {
            await LoadDataIfNeededAsync(() => LoadDataAsync());
        }
    }

    protected virtual async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchDataAsync();
        }
    }

    protected async Task OnChange(QueryModel<TDto> queryModel)
    {
        // Only calls after the first one rebuild the query.
        if (_isTableFirstChange)
        {
            _isTableFirstChange = false;

            return;
        }

        // Earlier values, compared at the end to decide whether to clear the selection and reload.
        var filter = Filter;
        var sorting = Sorting;

        List<string> sortStrings = [];
        foreach (var sortModel in queryModel.SortModel)
        {
            // Unsorted columns are skipped. Name ascending plus Age descending gives "Name asc,
            // Age desc".
            if (sortModel.SortDirection == SortDirection.None)
            {
                continue;
            }

            var direction = sortModel.SortDirection == SortDirection.Ascending ? "asc" : "desc";
            sortStrings.Add($"{sortModel.FieldName} {direction}");
        }

        if (sortStrings.Count != 0)
        {
            Sorting = sortStrings.JoinAsString(", ");
        }
        else
        {
            // With every sort cleared, the old order is dropped too.
            Sorting = string.Empty;
        }

        List<string> filterStrings = [];
        foreach (var filterModel in queryModel.FilterModel)
        {
            var columnStart = filterStrings.Count;
            foreach (var tableFilter in filterModel.Filters)
            {
                // Clauses without a value are skipped, except IsNull and IsNotNull, which need
                // none.
                if (tableFilter.Value is null && tableFilter.FilterCompareOperator != TableFilterCompareOperator.IsNull && tableFilter.FilterCompareOperator != TableFilterCompareOperator.IsNotNull)
                {
                    continue;
                }

                string filterConnector;
                if (tableFilter.FilterCondition == TableFilterCondition.And)
                {
                    filterConnector = "and";
                }
                else
                {
                    filterConnector = "or";
                }

                string op = string.Empty;
                string filterObj = string.Empty;

                if (tableFilter.Value is not null)
                {
                    filterObj = tableFilter.Value.ToString()!;

                    // Numeric and bool columns are inserted bare. Other values, bool? among them, are quoted.
                    if (filterModel is not FilterModel<int> && filterModel is not FilterModel<int?> && filterModel is not FilterModel<double> && filterModel is not FilterModel<double?> && filterModel is not FilterModel<bool>)
                    {
                        // Backslashes and double quotes are escaped before quoting, so the value
                        // a"b becomes "a\"b".
                        var escaped = filterObj.Replace("\\", "\\\\").Replace("\"", "\\\"");
                        filterObj = $"\"{escaped}\"";
                    }
                }
                // Any operator not listed falls back to Contains. NotEquals and NotContains
                // compare the positive test with false.
                switch (tableFilter.FilterCompareOperator)
                {
                    case TableFilterCompareOperator.Equals:
                        op = $".Equals({filterObj})";
                        break;
                    case TableFilterCompareOperator.Contains:
                        op = $".Contains({filterObj})";
                        break;
                    case TableFilterCompareOperator.StartsWith:
                        op = $".StartsWith({filterObj})";
                        break;
                    case TableFilterCompareOperator.EndsWith:
                        op = $".EndsWith({filterObj})";
                        break;
                    case TableFilterCompareOperator.GreaterThan:
                        op = $"> {filterObj}";
                        break;
                    case TableFilterCompareOperator.LessThan:
                        op = $"< {filterObj}";
                        break;
                    case TableFilterCompareOperator.GreaterThanOrEquals:
                        op = $">= {filterObj}";
                        break;
                    case TableFilterCompareOperator.LessThanOrEquals:
                        op = $"<= {filterObj}";
                        break;
                    case TableFilterCompareOperator.Condition:
                        op = $"== {filterObj}";
                        break;
                    case TableFilterCompareOperator.NotEquals:
                        op = $".Equals({filterObj}) == false";
                        break;
                    case TableFilterCompareOperator.IsNull:
                        op = "== null";
                        break;
                    case TableFilterCompareOperator.IsNotNull:
                        op = "!= null";
                        break;
                    case TableFilterCompareOperator.NotContains:
                        op = $".Contains({filterObj}) == false";
                        break;
                    case TableFilterCompareOperator.TheSameDateWith:
                        op = $".Equals({filterObj})";
                        break;
                    default:
                        op = $".Contains({filterObj})";
                        break;
                }

                // A Name column with Contains "ab" (And) and EndsWith "z" (Or) adds "and
                // Name.Contains(\"ab\")" and then "or Name.EndsWith(\"z\")". The first clause's
                // own connector is replaced below, so its condition has no effect.
                filterStrings.Add($"{filterConnector} {filterModel.FieldName}{op}");
            }

            // As in the table itself, a column's clauses are bracketed, its first connector is
            // dropped, and columns join by "and": "and (IsEnabled.Equals(True) or ...)".
            if (filterStrings.Count > columnStart)
            {
                filterStrings[columnStart] = "and (" + filterStrings[columnStart].Split(' ', 2)[1];
                filterStrings[^1] += ")";
            }
        }

        // Adding an int column Age GreaterThan 3 to the Name example gives "(Name.Contains(\"ab\")
        // or Name.EndsWith(\"z\")) and (Age> 3)".
        if (filterStrings.Count > 0)
        {
            // The first column's leading "and " is cut.
            Filter = filterStrings.JoinAsString(" ").Split(' ', 2)[1];
        }
        else if (!Filter.IsNullOrWhiteSpace())
        {
            // With every column filter removed, the old predicate is dropped too.
            Filter = string.Empty;
        }

        // Only a change in the filter text clears the selection; a sort change keeps it.
        if (!string.Equals(Filter, filter, StringComparison.Ordinal))
        {
            SelectionStore.Reset();
        }

        // A sort or filter that was just cleared reloads as well.
        if (!Sorting.IsNullOrWhiteSpace() || !Filter.IsNullOrWhiteSpace() || !sorting.IsNullOrWhiteSpace() || !filter.IsNullOrWhiteSpace())
        {
            await LoadDataIfNeededAsync(() => LoadDataAsync());
        }
    }

    /// <summary>
    /// Each list holds at most one entry, so the outputs are Sorting and Filter, with blank values
    /// turned into empty strings.
    /// </summary>
    protected void JointQuerysorting(out string? sortingStr, out string? predicateStr)
    {
        var sortings = new List<string>();
        if (!Sorting.IsNullOrWhiteSpace())
        {
            sortings.Add(Sorting);
        }

        var filters = new List<string>();
        if (!Filter.IsNullOrWhiteSpace())
        {
            filters.Add(Filter);
        }
        sortingStr = sortings.JoinAsString(", ");
        predicateStr = filters.JoinAsString(" and ");
    }

    protected (string? sorting, string? predicate) GetJointQuerysorting()
    {
        JointQuerysorting(out var sorting, out var predicates);
        return (sorting, predicates);
    }

    protected TDto? ItemType22 { get; set; }

    protected virtual async Task DeleteSelectedItemsAsync()
    {
    }

    /// <summary>
    /// Clears selection, predicate and order, then reloads. PageIndex is kept as it is.
    /// </summary>
    protected virtual async Task ResetFiltersAsync()
    {
        SelectionStore.Reset();
        Filter = string.Empty;
        Sorting = string.Empty;
        await LoadDataIfNeededAsync(() => LoadDataAsync());
        // StateHasChanged rendered by LoadDataAsync's InvokeAsync(StateHasChanged)
    }

    protected void ToggleAdvancedFilters()
    {
        ShowAdvancedFilters = !ShowAdvancedFilters;
    }

    /// <summary>
    /// Called by LoadDataAsync after PageSize and PageIndex have defaults. The TotalCount it
    /// returns decides whether the load steps back a page.
    /// </summary>
    protected abstract Task<PagedResultDto<TDto>> FillPageDataAsync();

    protected async Task PaginationChangedAsync(PaginationEventArgs e)
    {
        // An event that repeats the current size and page does nothing.
        if (e.PageSize.Equals(PageSize) && e.Page.Equals(PageIndex))
        {
            return;
        }

        if (e.PageSize.Equals(PageSize))
        {
            if (!e.Page.Equals(PageIndex))
            {
                PageIndex = e.Page;
            }
        }
        else
        {
            // A new page size restarts at page 1: from page 4 at size 10, switching to 50 shows
            // rows 1 to 50.
            PageSize = e.PageSize;
            PageIndex = 1;
        }

        // As in SearchDataAsync, the URL is updated only outside a modal dialog.
        if (!IsModalDialog)
        {
            var newUrl = NavManager.GetUriWithQueryParameters(new Dictionary<string, object?>
            {
                ["size"] = PageSize,
                ["index"] = PageIndex
            });
            NavManager.NavigateTo(newUrl, false);
            await LoadDataIfNeededAsync(() => LoadDataAsync());
        }
        else
        {
            await LoadDataIfNeededAsync(() => LoadDataAsync());
        }
    }

    protected List<string>? SortPredicates { get; set; }
}
