/*
 * Component tests for the library's controls, built on the UiTestContext base. Each test renders
 * one control and drives it by clicks or by invoking the inner AntDesign component's callbacks
 * directly. It then checks markup, two-way bound values and the messages collected in Shown. The
 * uploader tests rely on the gateway base that the context configures.
 */
using Microsoft.AspNetCore.Components.Web;
using Oblalix.AspNetCore.Components;
using Volo.Abp;

namespace Oblalix.Web.UI.Tests;

public class ControlTests : UiTestContext
{
    /// <summary>
    /// Builds a finished upload whose Response is the raw JSON text, the way the upload control
    /// hands the server's answer to the component.
    /// </summary>
    private static UploadInfo Answer(string json) => new() { File = new UploadFileItem { FileName = "a.png", Response = json } };

    [Fact]
    public void Breadcrumb_HomeFromLongestPrefixCallerItemsAndTitle()
    {
        // BreadcrumbHome is static, so these registrations persist for later tests in the same
        // process. Register trims spaces and slashes around the prefix.
        BreadcrumbHome.Register("/crm", "/crm/home");
        BreadcrumbHome.Register(" crm/orders/ ", "/crm/orders/home");
        BreadcrumbHome.Register("/", "/site");
        // Resolve ignores host and query and picks the longest prefix that matches on a
        // path-segment boundary: /crm/orders/7 takes crm/orders, /crm/ordersx only /crm, and /crmx
        // falls back to /.
        Assert.Equal("/crm/orders/home", BreadcrumbHome.Resolve("http://x/crm/orders/7?a=1"));
        Assert.Equal("/crm/home", BreadcrumbHome.Resolve("/crm/ordersx"));
        Assert.Equal("/site", BreadcrumbHome.Resolve("/crmx"));

        // The component resolves its home link from the current address, so navigation comes
        // before the render.
        Get<NavigationManager>().NavigateTo("/crm/orders/7");
        var crumbs = Render<BreadcrumbComponent>(p => p
            .Add(x => x.BreadcrumbItems, [new BreadcrumbModel("订单", "/crm/orders"), new BreadcrumbModel("明细")])
            .Add(x => x.CurrentPageTitle, " 明细 "));
        var links = crumbs.FindAll("a").Select(a => (a.TextContent.Trim(), a.GetAttribute("href"))).ToList();
        // The resolved home comes first as 首页, then caller items that have a Url. The padded title
        // equals the last item once trimmed, so 明细 appears in only one li.
        Assert.Equal([("首页", "/crm/orders/home"), ("订单", "/crm/orders")], links);
        Assert.Single(crumbs.FindAll("li"), li => li.TextContent.Contains("明细"));

        // A title that differs from the last item is added as a final crumb in plain text, not a
        // link.
        crumbs.Render(p => p.Add(x => x.BreadcrumbItems, [new BreadcrumbModel("订单", "/crm/orders")]).Add(x => x.CurrentPageTitle, "T"));
        Assert.DoesNotContain(crumbs.FindAll("a"), a => a.TextContent.Contains('T'));
        Assert.Contains("T", crumbs.FindAll("li").Last().TextContent);
    }

    [Fact]
    public void YesNoPicker_RadioAndSelectModes()
    {
        bool? value = true;
        var radio = Render<YesNoPicker>(p => p.Add(x => x.Value, value).Add(x => x.ValueChanged, (bool? v) => value = v));
        Assert.Equal(["是", "否"], radio.FindAll("label.ant-radio-wrapper").Select(x => x.TextContent.Trim()));
        // Clicking the second label, 否, sends false through ValueChanged.
        radio.FindAll("label.ant-radio-wrapper")[1].Click();
        Assert.False(value);

        var select = Render<YesNoPicker>(p => p.Add(x => x.Mode, YesNoPickerMode.Select).Add(x => x.Value, true).Add(x => x.ValueChanged, (bool? v) => value = v));
        // Select mode is driven by invoking the inner Select's ValueChanged with null, which
        // checks that clearing the choice reaches the caller as null.
        select.InvokeAsync(() => select.FindComponent<Select<bool?, KeyValuePair<string, bool>>>().Instance.ValueChanged.InvokeAsync(null));
        Assert.Null(value);
    }

    [Fact]
    public void IsEnabledPicker_RadioAndSelectModes()
    {
        bool? value = null;
        // No Value is given, so the group starts with nothing chosen; clicking 启用 sends true.
        var radio = Render<IsEnabledPicker>(p => p.Add(x => x.ValueChanged, (bool? v) => value = v));
        Assert.Equal(["启用", "禁用"], radio.FindAll("label.ant-radio-wrapper").Select(x => x.TextContent.Trim()));
        radio.FindAll("label.ant-radio-wrapper")[0].Click();
        Assert.True(value);

        var select = Render<IsEnabledPicker>(p => p.Add(x => x.Mode, IsEnabledPickerMode.Select));
        // Select mode renders no radio inputs, only one Select.
        Assert.Empty(select.FindAll("input[type=radio]"));
        Assert.Single(select.FindComponents<Select<bool?, KeyValuePair<string, bool>>>());
    }

    [Fact]
    public void CodeNamePicker_NameFollowsValueAndEmptyOptionsShowOneDisabledItem()
    {
        string? name = "old";
        List<OptionDto> options = [new() { Value = "A", Name = "甲" }, new() { Value = "B", Name = "乙" }];
        // The name is pushed out through NameChanged from the option whose Value matches: B gives
        // 乙. An unknown Z leaves the name as it was, and null clears it.
        var picker = Render<CodeNamePicker>(p => p.Add(x => x.Options, options).Add(x => x.Value, "B").Add(x => x.Name, name)
            .Add(x => x.NameChanged, (string? n) => name = n));
        Assert.Equal("乙", name);

        picker.Render(p => p.Add(x => x.Value, "Z"));
        Assert.Equal("乙", name);
        picker.Render(p => p.Add(x => x.Value, null));
        Assert.Null(name);

        var empty = Render<CodeNamePicker>(p => p.Add(x => x.EmptyOptionsText, "没有类别"));
        // With no options the Select gets a single disabled entry carrying EmptyOptionsText, and
        // 暂无数据 when no text is given.
        var source = empty.FindComponent<Select<string, OptionDto>>().Instance.DataSource!.Single();
        Assert.Equal(("没有类别", true), (source.Name, source.Disabled));
        Assert.Equal("暂无数据", Render<CodeNamePicker>().FindComponent<Select<string, OptionDto>>().Instance.DataSource!.Single().Name);
    }

    [Fact]
    public async Task ImageUploader_UploadsUpToMaxCountJoinsGatewayAndRemoves()
    {
        List<UploadFileInfo>? bound = [new() { Url = "/f/1", FileName = "1" }];
        // One image is already bound and MaxCount is 3, so two more uploads fit.
        var uploader = Render<ImageUploader>(p => p.Add(x => x.ImageUrls, bound).Add(x => x.MaxCount, 3).Add(x => x.CategoryId, "cat")
            .Add(x => x.ImageUrlsChanged, (List<UploadFileInfo>? v) => bound = v));
        var upload = uploader.FindComponent<Upload>().Instance;
        // Uploads post to the gateway's upload address, with CategoryId sent as categoryId form
        // data.
        Assert.Equal(("http://gw/upload", "cat"), (upload.Action, upload.Data!["categoryId"]));

        // Of the four returned entries, the empty url is skipped and /f/4 is dropped because three
        // images already fill MaxCount. Relative URLs are shown with the gateway base in front.
        await uploader.InvokeAsync(() => upload.OnSingleCompleted.InvokeAsync(Answer("""[{"url":"/f/2"},{"url":""},{"url":"/f/3"},{"url":"/f/4"}]""")));
        Assert.Equal(["/f/1", "/f/2", "/f/3"], bound!.Select(x => x.Url));
        Assert.Equal("http://gw/f/2", uploader.FindAll("img")[1].GetAttribute("src"));

        // The last button is clicked once per image. Removing the last image leaves the bound
        // value null, not an empty list.
        foreach (var _ in bound.ToList())
        {
            uploader.FindAll("button")[^1].Click();
        }

        Assert.Null(bound);
        var card = Render<ImageUploader>(p => p.Add(x => x.DisplayMode, ImageUploadMode.Card));
        Assert.Contains("上传图片", card.Markup);
    }

    [Fact]
    public async Task AvatarUploader_UploadIgnoresBadAnswersAndRemovesAfterConfirm()
    {
        string? url = null;
        // With no avatar URL, the Initial text fills the empty placeholder.
        var avatar = Render<AvatarUploader>(p => p.Add(x => x.Initial, "物").Add(x => x.AvatarUrlChanged, (string v) => url = v));
        Assert.Equal("物", avatar.Find(".avatar-uploader-empty").TextContent);
        var upload = avatar.FindComponent<Upload>().Instance;

        // Text that is not JSON changes nothing. From a JSON list, the first entry with a
        // non-empty url is taken.
        await avatar.InvokeAsync(() => upload.OnSingleCompleted.InvokeAsync(Answer("not json")));
        Assert.Null(url);
        await avatar.InvokeAsync(() => upload.OnSingleCompleted.InvokeAsync(Answer("""[{"url":""},{"url":"/a.png"}]""")));
        Assert.Equal("/a.png", url);

        avatar.Render(p => p.Add(x => x.AvatarUrl, url));
        Assert.Equal("http://gw/a.png", avatar.Find("img").GetAttribute("src"));
        // Removal asks for confirmation in a modal, and the URL is cleared only after its danger
        // button is clicked; the dialog opens asynchronously, so the test waits for it.
        avatar.Find(".avatar-uploader-half-delete").Click();
        Container.WaitForAssertion(() => Assert.Contains("确定要移除当前头像吗？", Shown));
        Container.Find(".ant-modal-confirm .ant-btn-dangerous").Click();
        avatar.WaitForAssertion(() => Assert.Null(url));
    }

    [Fact]
    public async Task Export_LocksWhileRunningAndUnlocksAfterAThrow()
    {
        var release = new TaskCompletionSource();
        var calls = 0;
        // Only the first call waits on release; later calls finish at once.
        var export = Render<ExportComponent>(p => p.Add(x => x.OnExportItems, (MouseEventArgs _) => ++calls == 1 ? release.Task : Task.CompletedTask));
        Task Click() => export.InvokeAsync(() => export.FindComponent<Button>().Instance.OnClick.InvokeAsync(new MouseEventArgs()));

        var first = Click();
        // While the first export runs, the button is disabled and the label stays.
        Assert.True(export.Find("button").HasAttribute("disabled"));
        Assert.Contains("导出Excel", export.Markup);
        // A second click during the run is ignored, so calls stays at 1.
        await Click();
        Assert.Equal(1, calls);

        // Failing the first run rethrows to its caller but still unlocks the button, so the next
        // click runs a second export.
        release.SetException(new InvalidOperationException());
        await Assert.ThrowsAsync<InvalidOperationException>(() => first);
        await Click();
        Assert.Equal(2, calls);
    }

    [Fact]
    public void CopyText_CopiesThroughJsAndReportsTheResult()
    {
        // The copy result is set per text: M001 copies and M002 fails. A blank text never calls
        // JS, so only two invocations are recorded.
        JSInterop.Setup<bool>("copyClipboard", "M001").SetResult(true);
        JSInterop.Setup<bool>("copyClipboard", "M002").SetResult(false);
        Render<CopyTextButton>(p => p.Add(x => x.Text, "M001")).Find("button").Click();
        Assert.Contains("复制成功", Shown);
        Render<CopyTextButton>(p => p.Add(x => x.Text, "M002")).Find("button").Click();
        Assert.Contains("复制失败", Shown);
        Render<CopyTextButton>(p => p.Add(x => x.Text, " ")).Find("button").Click();
        Assert.Equal(2, JSInterop.Invocations["copyClipboard"].Count);
    }

    [Fact]
    public void ZenMode_TogglesTheLayoutStateAndIcon()
    {
        var layout = Get<LayoutStateService>();
        var changes = 0;
        layout.OnChange += () => changes++;
        // The button flips the shared LayoutStateService, and the icon class follows the state.
        var button = Render<ZenModeButton>();

        button.Find("button").Click();
        Assert.True(layout.IsZenMode);
        Assert.Single(button.FindAll(".zen-restore-icon"));
        button.Find("button").Click();
        Assert.False(layout.IsZenMode);
        Assert.Single(button.FindAll(".zen-maximize-icon"));
        // Two real toggles give exactly two OnChange events.
        Assert.Equal(2, changes);
    }

    [Fact]
    public void ColumnToggle_TipAndIconFollowHidden()
    {
        var clicks = 0;
        var toggle = Render<ColumnToggleButton>(p => p.Add(x => x.Hidden, true).Add(x => x.OnClick, () => clicks++));
        // The tip is read from the wrapping span's title. Hidden true offers to show more columns
        // with the eye icon, and false offers to hide them.
        Assert.Equal("显示更多列", toggle.Find("span").GetAttribute("title"));
        Assert.Contains("anticon-eye", toggle.Markup);
        toggle.Find("button").Click();
        Assert.Equal(1, clicks);
        toggle.Render(p => p.Add(x => x.Hidden, false));
        Assert.Equal("隐藏更多列", toggle.Find("span").GetAttribute("title"));
        Assert.Contains("anticon-eye-invisible", toggle.Markup);
    }

    [Fact]
    public void MoreAction_BorderedOrTextWithLocalizedTitle()
    {
        var text = Render<MoreActionButton>();
        Assert.Equal("更多操作", text.Find(".more-action-btn-wrap").GetAttribute("title"));
        // By default the button is text-styled; HasBorder removes ant-btn-text.
        Assert.Contains("ant-btn-text", text.Find("button").ClassName);
        Assert.DoesNotContain("ant-btn-text", Render<MoreActionButton>(p => p.Add(x => x.HasBorder, true)).Find("button").ClassName);
    }

    [Fact]
    public void Back_GoesToUrlAndBlankDoesNothing()
    {
        var nav = Get<NavigationManager>();
        // A blank Url does not navigate, so the address stays at the base.
        Render<BackButton>(p => p.Add(x => x.Url, " ")).Find("button").Click();
        Assert.Equal("http://localhost/", nav.Uri);
        Render<BackButton>(p => p.Add(x => x.Url, "/items").Add(x => x.Text, "返回")).Find("button").Click();
        Assert.Equal("http://localhost/items", nav.Uri);
    }

    [Fact]
    public void FooterSectionAndMenuBits()
    {
        string? chosen = null;
        var footer = Render<PageTotalCount>(p => p.Add(x => x.Total, 42).Add(x => x.PageSize, 10).Add(x => x.PageSizeItems, new[] { 10, 20 })
            .Add(x => x.OnPageSize, (Action<string>)(s => chosen = s)));
        Assert.Contains("共 42 条记录", footer.Markup);
        // Choosing 20 in the page-size Select reaches OnPageSize as the string 20.
        footer.InvokeAsync(() => footer.FindComponent<Select<int, string>>().Instance.ValueChanged.InvokeAsync(20));
        Assert.Equal("20", chosen);

        Assert.Contains("基本信息", Render<FormSectionHeader>(p => p.Add(x => x.Title, "基本信息")).Markup);

        var common = new CommonComponent();
        // CommonComponent's templates are used directly as render fragments; titleTemplate2022
        // renders the menu icon, the title in a span and a down arrow.
        var menu = Render(builder =>
        {
            builder.AddContent(0, common.iconTemplate("home"));
            builder.AddContent(1, common.titleTemplate("菜单"));
            builder.AddContent(2, common.titleTemplate2022(new CommonComponent.MenuDefinition { menuIcon = "table", menuTitle = "列表" }));
        });
        Assert.Contains("anticon-home", menu.Markup);
        Assert.Contains("菜单", menu.Markup);
        Assert.Contains("anticon-down", menu.Markup);
        Assert.Contains("<span>列表</span>", menu.Markup);
    }

    [Fact]
    public async Task ExceptionInformer_FriendlyMessageOrFixedText()
    {
        var informer = Get<IWeExceptionInformer>();
        // A UserFriendlyException shows its own message; any other exception shows a fixed text
        // and never its own message.
        await Container.InvokeAsync(() => informer.InformAsync(new UserFriendlyException("外部系统未连接")));
        await Container.InvokeAsync(() => informer.InformAsync(new InvalidOperationException("secret")));
        Assert.Contains("外部系统未连接", Shown);
        Assert.Contains("操作失败，请稍后重试", Shown);
        Assert.DoesNotContain("secret", Shown);
    }

    [Fact]
    public void SelectionStore_ChangedOncePerBatchNotForNoOps_ReconcileKeepsOffPageRows()
    {
        var store = new RowSelectionStore<Row, int>();
        var changes = 0;
        store.Changed += () => changes++;
        Row[] rows = [new() { Id = 1 }, new() { Id = 2 }, new() { Id = 3 }];

        // Adding rows that are already selected and removing an unknown id raise no Changed, so
        // these three calls give one event.
        store.AddRange(rows);
        store.AddRange(rows);
        store.Remove(9);
        Assert.Equal(1, changes);

        // Reconciling touches only rows on the given page: row 1 is deselected and row 2 kept,
        // while row 3 is off the page and stays, leaving {2, 3}.
        store.ReconcilePage([rows[0], rows[1]], row => row.Id == 2);
        Assert.Equal([2, 3], store.SelectedIds.Order());
        // Row 2 is already selected, so this pass changes nothing and raises no event.
        store.ReconcilePage([rows[1]], _ => true);
        Assert.Equal(2, changes);
        store.Reset();
        // The first Reset clears the selection and raises an event; the second finds nothing to
        // clear and stays silent.
        store.Reset();
        Assert.Equal(3, changes);
    }
}
