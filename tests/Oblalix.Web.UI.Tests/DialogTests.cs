/*
 * Drives the page's modal, drawer and extra-data dialogs through the shared AntDesign container.
 * It checks that validation blocks OnOk until the form is valid, that an OnOk that throws keeps
 * the modal open and shows its message, and how the validation notification trims a long error
 * list.
 */
namespace Oblalix.Web.UI.Tests;

public class DialogTests : UiTestContext
{
    /// <summary>
    /// Clicks the primary button in the open modal's footer, which runs validation first and then
    /// OnOk.
    /// </summary>
    private void ClickOk() => Container.Find(".ant-modal-footer .ant-btn-primary").Click();

    [Fact]
    public async Task Dialog_ValidatesThenSavesAndCloses()
    {
        var page = RenderPage();
        var input = new Row();
        var saved = new List<string?>();
        var dialog = await page.InvokeAsync(() => page.Instance.Dialog(input, isEdit: true));
        dialog.OnOk = option =>
        {
            saved.Add(option.MasterData!.Name);
            return Task.CompletedTask;
        };
        Container.WaitForAssertion(() => Assert.Single(Container.FindAll(".test-form")));

        // Name is still null, so the Required rule on Row fails and OnOk is never reached.
        ClickOk();
        Container.WaitForAssertion(() => Assert.Contains("有 1 项待完善", Shown));
        Assert.Contains("名称 不能为空", Shown);
        Assert.Empty(saved);

        // The dialog validates the same Row instance it was given, so changing it here is enough
        // for the second click to pass.
        input.Name = "ok";
        ClickOk();
        Container.WaitForAssertion(() => Assert.Equal(["ok"], saved));
        Container.WaitForAssertion(() => Assert.False(dialog.Config.Visible));
    }

    [Fact]
    public async Task Dialog_RefusalShowsItsMessageAndKeepsTheDialogOpen()
    {
        var page = RenderPage();
        var dialog = await page.InvokeAsync(() => page.Instance.Dialog(new Row { Name = "dup" }));
        // The outer and inner messages are shown joined together, which gives the combined text
        // checked below.
        dialog.OnOk = _ => throw new Exception("保存失败", new Exception("：编码已存在"));
        Container.WaitForAssertion(() => Assert.Single(Container.FindAll(".test-form")));

        ClickOk();
        Container.WaitForAssertion(() => Assert.Contains("保存失败：编码已存在", Shown));
        Assert.True(dialog.Config.Visible);
    }

    [Fact]
    public void Validation_ListsEightAtMostEscapedThenTheRest()
    {
        // With eleven errors, eight are listed HTML-escaped and a ninth list item reports the
        // remaining three, so items 9 to 11 never appear.
        var errors = Enumerable.Range(1, 11).Select(i => $"<b>{i}</b>").ToList();
        _ = Container.InvokeAsync(() => MasterDataValidationHelper.ShowErrorsAsync(null, Get<NotificationService>(), errors));

        Container.WaitForAssertion(() => Assert.Contains("有 11 项待完善", Shown));
        Assert.Equal(9, Container.FindAll(".ant-notification li").Count);
        Assert.Contains("&lt;b&gt;8&lt;/b&gt;", Shown);
        Assert.DoesNotContain("&lt;b&gt;9&lt;/b&gt;", Shown);
        Assert.Contains("…另有 3 项", Shown);
    }

    [Fact]
    public void Form_WithoutOptionsFails()
    {
        Assert.Throws<InvalidOperationException>(() => Render<TestForm>());
    }

    [Fact]
    public async Task Drawer_ShowsTheFormWithItsDrawerRef()
    {
        var page = RenderPage();
        await page.InvokeAsync(() => page.Instance.Drawer(new Row { Name = "shown" }));
        // The test form prints its Name and, when it holds a drawer ref, the in-drawer marker.
        Container.WaitForAssertion(() => Assert.Contains("shown in-drawer", Container.Find(".test-form").TextContent));
    }

    [Fact]
    public async Task ExtraDialog_GivesTheFormItsExtraDataAndValidates()
    {
        var page = RenderPage();
        var input = new ExpandInputOption<Row, string> { MasterData = new Row(), ExtraData1 = "extra" };
        var saved = 0;
        var dialog = await page.InvokeAsync(() => page.Instance.ExtraDialog(input));
        dialog.OnOk = _ => { saved++; return Task.CompletedTask; };
        // The extra data and the still-empty Name render together as extra:.
        Container.WaitForAssertion(() => Assert.Equal("extra:", Container.Find(".test-extra").TextContent));

        ClickOk();
        Container.WaitForAssertion(() => Assert.Contains("名称 不能为空", Shown));
        input.MasterData.Name = "n";
        ClickOk();
        Container.WaitForAssertion(() => Assert.Equal(1, saved));
    }
}
