/*
 * Tests the list page base through the sample list page and the fake row service. It covers paging
 * driven by the query string and settings, and how AntDesign table sort and filter models become
 * the sorting and filter strings sent to the service. It also covers a selection store kept across
 * pages, single and bulk deletes with confirmation and error display, and permission flags taken
 * from policies. Service.Calls records each request as text, so most checks compare the last
 * recorded call.
 */
using AngleSharp.Dom;
using AntDesign.TableModels;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp;

namespace Oblalix.Web.UI.Tests;

public class ListPageTests : UiTestContext
{
    /// <summary>
    /// Builds a table report for the first 8-row page with the given sorts and filters.
    /// </summary>
    private static QueryModel<Row> Query(ITableSortModel[] sorts, params ITableFilterModel[] filters) => new(1, 8, 0, sorts, filters);

    /// <summary>
    /// Wraps one field condition in a filter model; the condition only joins filters inside the
    /// same model.
    /// </summary>
    private static FilterModel<T> Filter<T>(string field, object? value, TableFilterCompareOperator op, TableFilterCondition condition = TableFilterCondition.And) =>
        new(0, field, null, [new TableFilter(string.Empty, value!, true, op, condition)], TableFilterType.FieldType);

    private string Uri => Get<NavigationManager>().Uri;

    [Fact]
    public async Task PagedList_LoadsPagesAndFollowsSettings()
    {
        var page = RenderPage();

        // Size and index come from the page's defaults, while size and border come from the
        // Settings entries in the test host.
        Assert.Equal((8, 1), (page.Instance.PageSize, page.Instance.PageIndex));
        Assert.Equal(8, page.Instance.Data!.Items.Count);
        Assert.Equal("共 20 条记录", page.Find("#total").TextContent);
        Assert.Equal((TableSize.Small, false), (page.Instance.Size, page.Instance.Border));

        // Page 3 of 8 skips 16 rows, so the first row is Id 17, and the page writes size and index
        // back into the URL.
        await page.InvokeAsync(() => page.Instance.Paginate(3, 8));
        Assert.EndsWith("?size=8&index=3", Uri);
        Assert.Equal(17, page.Instance.Data!.Items[0].Id);

        // Enter reloads from page one.
        await page.InvokeAsync(() => page.Instance.Key("Enter"));
        Assert.Equal(1, page.Instance.PageIndex);
        Assert.EndsWith("?size=8&index=1", Uri);
    }

    [Fact]
    public void PagedList_PageStartingAtTheEndStepsBack()
    {
        // With 20 rows, page 5 of size 5 starts past the end, so the page steps back to page 4,
        // whose first row is Id 16.
        var page = RenderPage(5, 5);

        Assert.Equal(4, page.Instance.PageIndex);
        Assert.Equal(16, page.Instance.Data!.Items[0].Id);
    }

    [Fact]
    public async Task PagedList_NewSizeReturnsToPageOneAndRepeatedEventDoesNothing()
    {
        var page = RenderPage(5, 3);
        var calls = Service.Calls.Count;

        // Repeating the current page and size sends no request.
        await page.InvokeAsync(() => page.Instance.Paginate(3, 5));
        Assert.Equal(calls, Service.Calls.Count);

        await page.InvokeAsync(() => page.Instance.Paginate(3, 10));
        Assert.Equal((10, 1), (page.Instance.PageSize, page.Instance.PageIndex));
        // A new size restarts at page one, and the empty sorting and filter leave two trailing
        // spaces in the call text.
        Assert.Equal("list 0 10  ", Service.Calls[^1]);
    }

    [Fact]
    public async Task SortAndFilter_BuildStringsForTheServiceAndResetClearsThem()
    {
        var page = RenderPage();
        var query = Query(
            [new SortModel<string>(0, 1, "Name", SortDirection.Ascending), new SortModel<string>(1, 2, "Code", SortDirection.Descending)],
            Filter<string>("Name", "a\"b\\c", TableFilterCompareOperator.Contains),
            new FilterModel<int>(0, "Stock", null, [new TableFilter(string.Empty, 5, true, TableFilterCompareOperator.GreaterThan, TableFilterCondition.Or),
                new TableFilter(string.Empty, 2, true, TableFilterCompareOperator.LessThan, TableFilterCondition.Or)], TableFilterType.FieldType),
            Filter<string>("Code", null, TableFilterCompareOperator.IsNull),
            Filter<bool>("Locked", true, TableFilterCompareOperator.Equals),
            Filter<bool>("Locked", false, TableFilterCompareOperator.Condition),
            Filter<string>("Name", null, TableFilterCompareOperator.Equals));

        await page.InvokeAsync(() => page.Instance.Change(query));

        Assert.Equal("Name asc, Code desc", page.Instance.SortingValue);
        // Conditions in the same model join with their own or, and models join with and. Quotes
        // and backslashes are escaped, IsNull becomes == null, a bool Equals calls Equals and
        // Condition compares with ==. An Equals with a null value adds nothing.
        Assert.Equal("(Name.Contains(\"a\\\"b\\\\c\")) and (Stock> 5 or Stock< 2) and (Code== null) and (Locked.Equals(True)) and (Locked== False)",
            page.Instance.FilterValue);
        Assert.Equal($"list 0 8 Name asc, Code desc {page.Instance.FilterValue}", Service.Calls[^1]);

        // The table reports every sort and filter removed.
        await page.InvokeAsync(() => page.Instance.Change(Query([])));
        // Clearing yields empty strings, not the null the page starts with.
        Assert.Equal(("", ""), (page.Instance.SortingValue, page.Instance.FilterValue));
        Assert.Equal("list 0 8  ", Service.Calls[^1]);

        await page.InvokeAsync(() => page.Instance.Change(query));

        // Reset clears the query applied just before and reloads.
        await page.InvokeAsync(() => page.Instance.Reset());
        Assert.Equal(("", ""), (page.Instance.SortingValue, page.Instance.FilterValue));
        Assert.Equal("list 0 8  ", Service.Calls[^1]);
    }

    [Fact]
    public async Task PagedList_FirstTableChangeIsIgnored_SelectionResetOnlyWhenFilterChanges()
    {
        var page = RenderPage();
        // The table's own first report was ignored: one load, no sorting.
        Assert.Single(Service.Calls);
        Assert.Null(page.Instance.SortingValue);

        var filtered = Query([], Filter<string>("Name", "R", TableFilterCompareOperator.StartsWith));
        await page.InvokeAsync(() => page.Instance.Change(filtered));
        page.Instance.Store.Add(Service.Rows[0]);
        // Reporting the same filter again keeps the selection.
        await page.InvokeAsync(() => page.Instance.Change(filtered));
        Assert.Equal(1, page.Instance.Store.Count);

        // A different filter clears the selection. NotEquals compares Equals with false, and a
        // lone Or condition adds no or.
        await page.InvokeAsync(() => page.Instance.Change(Query([], Filter<string>("Name", "R", TableFilterCompareOperator.NotEquals, TableFilterCondition.Or))));
        Assert.Equal("(Name.Equals(\"R\") == false)", page.Instance.FilterValue);
        Assert.Equal(0, page.Instance.Store.Count);
    }

    [Fact]
    public async Task Selection_StaysAcrossPagesWithHeaderStatesAndDisabledRows()
    {
        // Row Id 2 is locked, so its checkbox is disabled and the header box selects only Ids 1, 3
        // and 4.
        Service.Rows[1].Locked = true;
        var page = RenderPage(4);
        string Header() => page.Find("thead .ant-checkbox").ClassName!;
        IElement Box(int row) => page.FindAll("tbody input[type=checkbox]")[row];

        page.WaitForAssertion(() => Assert.True(Box(1).HasAttribute("disabled")));
        // The change is retried inside the assertion until the selection shows up.
        page.WaitForAssertion(() =>
        {
            page.Find("thead input[type=checkbox]").Change(true);
            Assert.Equal([1, 3, 4], page.Instance.Store.SelectedIds.Order());
        });

        await page.InvokeAsync(() => page.Instance.Paginate(2, 4));
        // Page 2 shows nothing selected, yet the store keeps the three selections from page 1;
        // adding Id 5 makes four.
        Assert.DoesNotContain("checked", Header());
        Assert.False(Box(0).HasAttribute("checked"));
        await page.InvokeAsync(() => page.Instance.Store.Add(Service.Rows[4]));
        Assert.Equal(4, page.Instance.Store.Count);

        await page.InvokeAsync(() => page.Instance.Paginate(1, 4));
        Assert.True(Box(0).HasAttribute("checked"));
        Assert.Contains("ant-checkbox-checked", Header());
        await page.InvokeAsync(() => page.Instance.Store.Remove(1));
        await page.InvokeAsync(() => page.Instance.Paginate(1, 4));
        // With Id 1 removed, page 1 is only partly selected.
        Assert.Contains("ant-checkbox-indeterminate", Header());
        // Selecting all re-adds Id 1, giving 1, 3, 4 and 5; clearing all then removes only page
        // 1's Ids, which leaves 5.
        page.Find("thead input[type=checkbox]").Change(true);
        Assert.Equal(4, page.Instance.Store.Count);
        page.Find("thead input[type=checkbox]").Change(false);
        Assert.Equal([5], page.Instance.Store.SelectedIds);
    }

    [Fact]
    public async Task DeleteOne_ConfirmsUnlessShiftAndShowsRefusals()
    {
        var page = RenderPage();

        // With shift, the delete runs without a confirm modal.
        await page.InvokeAsync(() => page.Instance.Delete(3, shift: true));
        Assert.Contains("delete 3", Service.Calls);
        Assert.Contains("删除成功", Shown);

        _ = page.InvokeAsync(() => page.Instance.Delete(4, shift: false));
        Container.WaitForAssertion(() => Assert.Contains("确定删除该记录吗?", Shown));
        Assert.DoesNotContain("delete 4", Service.Calls);
        Container.Find(".ant-modal-confirm .ant-btn-primary").Click();
        Container.WaitForAssertion(() => Assert.Contains("delete 4", Service.Calls));

        // The service refuses once, so the error title and message show and loading is cleared.
        Service.Refuse = new BusinessException(message: "已锁定");
        await page.InvokeAsync(() => page.Instance.Delete(5, shift: true));
        Assert.Contains("删除失败", Shown);
        Assert.Contains("已锁定", Shown);
        Assert.False(page.Instance.Loading);
    }

    [Fact]
    public void Delete_RemoteMessageOrder()
    {
        var remote = new Volo.Abp.Http.Client.AbpRemoteCallException(new() { Message = "remote" });
        // A remote exception's message wins, including when it is the inner exception. A blank
        // remote message falls back to the outer message, and a message that is blank overall
        // falls back to the generic failure text.
        Assert.Equal("remote", TestListPage.Message(remote));
        Assert.Equal("remote", TestListPage.Message(new Exception("outer", remote)));
        Assert.Equal("outer", TestListPage.Message(new Exception("outer", new Volo.Abp.Http.Client.AbpRemoteCallException(new() { Message = " " }))));
        Assert.Equal("操作失败", TestListPage.Message(new Exception(" ")));
    }

    [Fact]
    public async Task DeleteSelected_SendsIdsAndClearsSelection_ZeroKeepsIt()
    {
        var page = RenderPage();
        page.Instance.Store.AddRange(Service.Rows.Take(2));

        // The service reports two rows removed, so the selection is emptied.
        await page.InvokeAsync(() => page.Instance.DeleteSelected(shift: true));
        Assert.Contains("deleteMany 1,2", Service.Calls);
        Assert.Contains("已删除 2 条记录", Shown);
        Assert.Equal(0, page.Instance.Store.Count);

        page.Instance.Store.Add(new Row { Id = 99 });
        // Id 99 is not among the rows, so zero rows are removed and the selection is kept.
        await page.InvokeAsync(() => page.Instance.DeleteSelected(shift: true));
        Assert.Contains("没有删除任何记录", Shown);
        Assert.Equal(1, page.Instance.Store.Count);

        _ = page.InvokeAsync(() => page.Instance.DeleteSelected(shift: false));
        Container.WaitForAssertion(() => Assert.Contains("确定删除选定项?", Shown));
    }

    [Fact]
    public void Permissions_FollowPolicies_ImportFollowsCreate_SignInChangeRechecks()
    {
        // Import is granted by the create policy rather than a policy of its own; nothing here
        // grants export.
        Auth.SetPolicies("p.create", "p.delete");
        var page = RenderPage();
        var p = page.Instance;
        Assert.Equal((true, false, true, true, false),
            (p.HasCreatePermission, p.HasUpdatePermission, p.HasDeletePermission, p.HasExcelImportPermission, p.HasExcelExportPermission));

        Auth.SetPolicies("p.update");
        // Changing the signed-in user makes the page check its policies again.
        Auth.SetAuthorized("someone else");
        page.WaitForAssertion(() => Assert.True(p.HasUpdatePermission));
        Assert.False(p.HasCreatePermission);
        Assert.False(p.HasExcelImportPermission);
    }

    [Fact]
    public void Permissions_AllowAnonymousAllGrantsEveryFlag()
    {
        // Every flag is granted without any policy being set.
        Configuration["AllowAnonymousAll"] = "true";
        var p = RenderPage().Instance;
        Assert.True(p.HasCreatePermission && p.HasUpdatePermission && p.HasDeletePermission && p.HasExcelImportPermission
                    && p.HasExcelExportPermission && p.HasMenuBuildPermission && p.HasSelfserviceEditPermission);
    }

    [Fact]
    public async Task Permissions_ACheckThatThrowsIsNotGranted()
    {
        var page = RenderPage();
        // The null argument makes the check throw, which counts as not granted.
        Assert.False(await page.InvokeAsync(() => page.Instance.Check(null!)));
    }

    [Fact]
    public async Task RowNumbersWithOffsetAndCtrlClickActivatesRow()
    {
        var page = RenderPage(5, 2);
        // Page 2 of size 5 numbers its first row 6, the offset plus one.
        Assert.Equal("6", page.FindAll("tbody tr.ant-table-row td")[1].TextContent.Trim());

        var click = (EventCallback<MouseEventArgs>)page.Instance.RowAttributes(Service.Rows[6])["onclick"];
        await page.InvokeAsync(() => click.InvokeAsync(new MouseEventArgs()));
        // A plain click leaves Activated at zero, while a click with the meta key activates the
        // row, here Id 7.
        Assert.Equal(0, page.Instance.Activated);
        await page.InvokeAsync(() => click.InvokeAsync(new MouseEventArgs { MetaKey = true }));
        Assert.Equal(7, page.Instance.Activated);

        // RandomPresetColor returns the name of a PresetColor value.
        Assert.True(Enum.TryParse<PresetColor>(page.Instance.RandomPresetColor(), out _));
    }
}
