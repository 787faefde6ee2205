/*
 * Exercises the Excel import toolbar against a fake import service. The popover menu's first
 * button downloads the template and the second opens the import dialog, whose upload component is
 * driven directly to simulate progress, completion and failure. Each test follows the dialog's
 * title and description and counts OnImported calls. It also checks that a session replaced by
 * reopening the dialog never takes over the display.
 */
using Volo.Abp;

namespace Oblalix.Web.UI.Tests;

public class ImportTests : UiTestContext
{
    private readonly FakeImportService _service = new();
    private int _imported;
    private readonly IRenderedComponent<ExcelImportToolbarItem> _toolbar;

    /// <summary>
    /// The template download returns Template as it stands, while Import receives the upload key
    /// and can be swapped between steps.
    /// </summary>
    private class FakeImportService : IExcelImportAppService
    {
        public ImportResult Template { get; set; } = new() { IsSuccessful = true, FileByte = [1], ResultsTips = "模板.xlsx" };
        public Func<string, Task<ImportResult>> Import { get; set; } = _ => Task.FromResult(new ImportResult { IsSuccessful = true, ResultsTips = "已导入 3 条" });
        public Task<ImportResult> DownloadImportTemplateAsync() => Task.FromResult(Template);
        public Task<ImportResult> ImportByFileKeyAsync(ExcelImportDto input) => Import(input.Key);
    }

    public ImportTests()
    {
        _toolbar = Render<ExcelImportToolbarItem>(p => p.Add(x => x.AppService, _service).Add(x => x.ImportTaskCenterUrl, "/import-tasks")
            .Add(x => x.OnImported, () => _imported++));
    }

    /// <summary>
    /// The popover's menu: template download, then the import dialog.
    /// </summary>
    private void Menu(int button) => Render(_toolbar.FindComponent<Popover>().Instance.ContentTemplate!).FindAll("button")[button].Click();

    private Upload? _upload;

    private Task Upload(string? fileName = null, UploadState state = UploadState.Success, int percent = 100, string response = """[{"key":""},{"key":"k1"}]""")
    {
        // The drop area hides while a file uploads; the upload that started still reports back.
        var upload = _toolbar.FindComponents<Upload>().SingleOrDefault()?.Instance ?? _upload!;
        _upload = upload;
        var info = new UploadInfo { File = new UploadFileItem { FileName = fileName ?? "data.xlsx", State = state, Percent = percent, Response = response } };
        // Reports below 100 percent or in a non-success state go through OnChange; only a
        // finished, successful upload goes through OnSingleCompleted. The default response holds
        // an empty key and k1, and the service receives k1.
        return _toolbar.InvokeAsync(() => percent < 100 || state != UploadState.Success ? upload.OnChange.InvokeAsync(info) : upload.OnSingleCompleted.InvokeAsync(info));
    }

    private string Title => _toolbar.Find(".ei-title").TextContent;
    private string Description => _toolbar.Find(".ei-desc").TextContent;

    [Fact]
    public async Task Import_TemplateSuccessValidationFailureAndFailure()
    {
        Menu(0);
        // The template bytes [1] arrive at saveAsFile base64-encoded as AQ==.
        Assert.Equal(["模板.xlsx", "AQ=="], JSInterop.VerifyInvoke("saveAsFile").Arguments);

        Menu(1);
        await Upload();
        Assert.Equal(("导入完成", "已导入 3 条", 1), (Title, Description, _imported));
        _toolbar.FindAll("button").Single(b => b.TextContent.Contains("查看导入任务")).Click();
        Assert.Equal("http://localhost/import-tasks", Get<NavigationManager>().Uri);

        // A failed result with bytes offers an error-file download, and OnImported is not called
        // again, so the count stays 1.
        _service.Import = key => Task.FromResult(new ImportResult { IsSuccessful = false, FileByte = "PK\u0003\u0004\u0014"u8.ToArray(), ResultsTips = $"{key} 有误" });
        Menu(1);
        await Upload();
        Assert.Equal(("导入失败", "k1 有误", 1), (Title, Description, _imported));
        _toolbar.FindAll("button").Single(b => b.TextContent.Contains("下载错误文件")).Click();
        // With no in-progress report naming the file, the error file takes a fixed base name
        // followed by 14 digits.
        Assert.Matches(@"^导入结果（错误原因）\d{14}\.xlsx$", JSInterop.VerifyInvoke("saveAsFile", 2)[1].Arguments[0]!.ToString());

        _service.Import = _ => throw new UserFriendlyException("无法读取该文件");
        Menu(1);
        await Upload();
        Assert.Equal(("导入失败", "无法读取该文件"), (Title, Description));
    }

    [Fact]
    public async Task Import_ErrorWorkbookExtensionFromBytesOrSourceName()
    {
        // The extension follows these leading bytes first, so they give .xls even for a.xlsx; once
        // the bytes change to 1..5, the source name b.xls decides.
        byte[] bytes = [0xD0, 0xCF, 0x11, 0xE0, 0xA1];
        _service.Import = _ => Task.FromResult(new ImportResult { FileByte = bytes });
        foreach (var (source, expected) in new[] { ("a.xlsx", ".xls"), ("b.xls", ".xls") })
        {
            Menu(1);
            // This in-progress report sets the source name used for the error file, even though
            // the completing report names data.xlsx.
            await Upload(source, UploadState.Uploading, 50);
            await Upload();
            _toolbar.FindAll("button").Single(b => b.TextContent.Contains("下载错误文件")).Click();
            var name = JSInterop.Invocations["saveAsFile"][^1].Arguments[0]!.ToString()!;
            Assert.StartsWith(Path.GetFileNameWithoutExtension(source) + "（错误原因）", name);
            Assert.EndsWith(expected, name);
            bytes = [1, 2, 3, 4, 5];
        }
    }

    [Fact]
    public async Task Import_FailedUploadStateAndStaleSessionIsIgnored()
    {
        Menu(1);
        await Upload("x.xlsx", UploadState.Fail, 0);
        Assert.Equal("上传失败", Title);
        // A response that is an object rather than a list of keys yields no file key, so the
        // upload fails with a message instead of importing.
        await Upload(response: """{"error":"网关错误"}""");
        Assert.Equal(("上传失败", "未获取到上传文件信息，请重新选择文件后再导入。"), (Title, Description));

        var pending = new TaskCompletionSource<ImportResult>();
        _service.Import = _ => pending.Task;
        Menu(1);
        var import = Upload();
        Assert.Equal("正在导入数据", Title);
        // Reopening the dialog starts a new session. The pending import then finishes into a stale
        // session: it still counts in OnImported, but the new dialog keeps its file-choice title.
        Menu(1);
        pending.SetResult(new ImportResult { IsSuccessful = true });
        await import;
        Assert.Equal("选择要导入的文件", Title);
        Assert.Equal(1, _imported);

        // A stale import that fails neither shows its failure nor stops the running import's timer.
        var failing = new TaskCompletionSource<ImportResult>();
        _service.Import = _ => failing.Task;
        var stale = Upload();
        Menu(1);
        _service.Import = _ => new TaskCompletionSource<ImportResult>().Task;
        _ = Upload();
        failing.SetException(new UserFriendlyException("旧文件有误"));
        await stale;
        // The elapsed-time text must reach a non-zero digit within three seconds, showing that the
        // current import's timer is still ticking.
        _toolbar.WaitForAssertion(() => Assert.Matches("^正在导入数据正在导入，请稍候…（已用 [1-9]", Title + Description), TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void Import_TemplateDownloadRefusesAnEmptyFile()
    {
        // An empty file counts as a failure even though IsSuccessful is true.
        _service.Template = new ImportResult { IsSuccessful = true, FileByte = [] };
        Menu(0);
        Assert.Contains("导入模板生成失败，请稍后重试", Shown);
        Assert.Empty(JSInterop.Invocations["saveAsFile"]);
    }
}
