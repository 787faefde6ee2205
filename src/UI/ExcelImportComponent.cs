/*
 * Shows a popover with template download and import buttons, and a modal that walks one Excel
 * import through the Idle, Uploading and Processing phases to Succeeded, ValidationFailed or
 * Failed. The Upload component posts the file to UploadServiceUrl. Its OnChange event moves the
 * dialog to Uploading and arms a two-minute watchdog. Its OnSingleCompleted event reads a file key
 * from the upload response and passes it to the ImportByFileKeyAsync parameter. A session counter
 * is raised whenever the dialog opens or a new upload starts, and late results or failures from
 * older runs are dropped. While Processing, a half-second timer refreshes the elapsed seconds
 * shown in the description.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Oblalix.Web.Foundation;
using OneOf;
using System.Text.Json;
using Volo.Abp;

namespace Oblalix.Web.UI;

public class ExcelImportComponent : AppComponentBasic
{
    /// <summary>
    /// 2 * 60 * 1000 = 120000 ms; an upload still in the Uploading phase after this delay is
    /// switched to Failed with a timeout message.
    /// </summary>
    private const int UploadWatchdogMilliseconds = 2 * 60 * 1000;

    private bool _visible;
    private string? _fileName;
    private string? _resultTips;
    private string? _failureTitle;
    private string? _failureDetail;
    private bool _hasErrorFile;
    /// <summary>
    /// Holds the workbook bytes returned with an import result; an empty array is stored as null,
    /// so _hasErrorFile always equals _errorFile != null.
    /// </summary>
    private byte[]? _errorFile;
    /// <summary>
    /// Set with DateTime.Now when Processing begins; the timer subtracts it from the current time
    /// to get _elapsedSeconds.
    /// </summary>
    private DateTime _processingStartedAt;
    private int _elapsedSeconds;
    /// <summary>
    /// Repeating 500 ms timer that runs only around Processing; it is stopped by BeginSession,
    /// StopTimer callers and DisposeAsync.
    /// </summary>
    private System.Threading.Timer? _timer;
    private System.Threading.Timer? _uploadWatchdog;
    /// <summary>
    /// Raised by BeginSession; async handlers capture it and compare it again before touching
    /// dialog state, so a mismatch marks their work as stale.
    /// </summary>
    private long _sessionId;

    // 横幅图资源根路径（静态资源 URL），供 CSS mask 引用
    private const string BannerAssetRoot = "/_content/Oblalix.Web.UI/svg/banners";

    // 当前横幅的图案文件名，后续更换横幅只需改这一行
    private const string BannerFileName = "import-banner-rows.svg";

    // 拼好的横幅图 URL（用于 CSS 的 mask-image）
    private const string BannerSvgUrl = $"{BannerAssetRoot}/{BannerFileName}";

    [Parameter] public string DialogTitle { get; set; } = "导入Excel数据";
    /// <summary>
    /// Receives the key parsed from the upload response and returns the outcome; when left unset,
    /// RunImportAsync fails with a "not configured" message.
    /// </summary>
    [Parameter] public Func<string, Task<ImportResult>>? ImportByFileKeyAsync { get; set; }
    [Parameter] public EventCallback OnDownloadExcelTemplate { get; set; }

    /// <summary>设置后，成功态会额外提供「查看导入任务」按钮，跳转到该地址。</summary>
    [Parameter] public string? ImportTaskCenterUrl { get; set; }

    /// <summary>
    /// Resolved once in OnInitialized and passed to the Upload component as its Action.
    /// </summary>
    private string UploadServiceUrl { get; set; } = string.Empty;

    [Inject] private IOptions<AppOptions> Options { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;
    /// <summary>
    /// Drives the title, description, header colors, body controls and footer buttons.
    /// </summary>
    private ExcelImportPhase Phase { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        LocalizationResource = typeof(BaseLocalizationResource);
        // A blank UploadUrl falls back to the gateway: RemovePostFix drops one trailing "/", so a
        // gateway of "gw/" gives "gw/api/media-service/file/upload".
        UploadServiceUrl = string.IsNullOrWhiteSpace(Options.Value.UploadUrl)
            ? Options.Value.GatewayUrl.RemovePostFix("/") + "/api/media-service/file/upload"
            : Options.Value.UploadUrl;
    }

    /// <summary>
    /// Used both as the visible heading and as the header's aria-label; Failed shows the title
    /// passed to SetFailure.
    /// </summary>
    private string PhaseTitle => Phase switch
    {
        ExcelImportPhase.Idle => "选择要导入的文件",
        ExcelImportPhase.Uploading => "正在上传文件",
        ExcelImportPhase.Processing => "正在导入数据",
        ExcelImportPhase.Succeeded => "导入完成",
        ExcelImportPhase.ValidationFailed => "导入失败",
        ExcelImportPhase.Failed => _failureTitle ?? "导入失败",
        _ => "导入Excel数据"
    };

    /// <summary>
    /// The Processing text embeds _elapsedSeconds, so each timer tick that calls StateHasChanged
    /// updates the counter shown.
    /// </summary>
    private string DialogDescription => Phase switch
    {
        ExcelImportPhase.Idle => "上传完成后自动开始导入；支持 .xlsx / .xls 格式。",
        ExcelImportPhase.Uploading => "正在上传文件，上传完成后将自动开始导入…",
        ExcelImportPhase.Processing => $"正在导入，请稍候…（已用 {_elapsedSeconds} 秒）",
        ExcelImportPhase.Succeeded => _resultTips ?? "数据已成功导入。",
        ExcelImportPhase.ValidationFailed => _resultTips ?? "导入失败。",
        ExcelImportPhase.Failed => _failureDetail ?? "导入过程中发生异常。",
        _ => string.Empty
    };

    private string? FileNameText => string.IsNullOrWhiteSpace(_fileName) ? null : "文件：" + _fileName;

    /// <summary>
    /// Start color of the header gradient; a success that returned an error workbook takes the same
    /// colors as ValidationFailed.
    /// </summary>
    private string HeaderFromColor => Phase switch
    {
        ExcelImportPhase.Succeeded => _hasErrorFile ? "#faad14" : "#52c41a",
        ExcelImportPhase.ValidationFailed => "#faad14",
        ExcelImportPhase.Failed => "#ff4d4f",
        _ => "#1677ff"
    };

    private string HeaderToColor => Phase switch
    {
        ExcelImportPhase.Succeeded => _hasErrorFile ? "#ffd666" : "#95de64",
        ExcelImportPhase.ValidationFailed => "#ffd666",
        ExcelImportPhase.Failed => "#ff7875",
        _ => "#69c0ff"
    };

    // 头部背景渐变 + 纹理（渐变作为背景铺底，纹理由 CSS mask 勾勒）
    private string HeaderBackgroundStyle =>
        $"background-image: linear-gradient(135deg, {HeaderFromColor}, {HeaderToColor});";

    /// <summary>
    /// Stretches the banner SVG over the pattern layer as a single unrepeated mask, in both
    /// prefixed and standard CSS properties.
    /// </summary>
    private string HeaderPatternStyle =>
        $"-webkit-mask-image: url({BannerSvgUrl}); mask-image: url({BannerSvgUrl}); " +
        "-webkit-mask-size: 100% 100%; mask-size: 100% 100%; " +
        "-webkit-mask-repeat: no-repeat; mask-repeat: no-repeat;";

    /// <summary>
    /// Starting a new session orphans any import still running and stops its timer; a pending
    /// upload watchdog then does nothing, because the phase is no longer Uploading.
    /// </summary>
    private Task OpenImportDialogAsync()
    {
        BeginSession();
        _fileName = null;
        _resultTips = null;
        _errorFile = null;
        _hasErrorFile = false;
        _failureTitle = null;
        _failureDetail = null;
        Phase = ExcelImportPhase.Idle;
        _visible = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called for every upload change, including progress events. A failure is reported only before
    /// the import starts, so a late failure event cannot overwrite a result. Events at 100 % are
    /// left to OnUploadCompletedAsync. Repeated progress events while Uploading or Processing are
    /// ignored, so only the first event of a new file opens a session.
    /// </summary>
    private Task OnUploadChangedAsync(UploadInfo uploadInfo)
    {
        var file = uploadInfo?.File;
        if (file is null || string.IsNullOrWhiteSpace(file.FileName))
        {
            return Task.CompletedTask;
        }

        if (IsUploadFailed(file))
        {
            if (Phase is ExcelImportPhase.Idle or ExcelImportPhase.Uploading)
            {
                StopUploadWatchdog();
                SetFailure("上传失败", $"「{file.FileName}」上传未成功，请检查网络或文件大小后重试。");
                _visible = true;
                StateHasChanged();
            }

            return Task.CompletedTask;
        }

        if (file.Percent >= 100)
        {
            return Task.CompletedTask;
        }

        if (Phase is ExcelImportPhase.Uploading or ExcelImportPhase.Processing)
        {
            return Task.CompletedTask;
        }

        BeginSession();
        _fileName = file.FileName;
        Phase = ExcelImportPhase.Uploading;
        _visible = true;
        StartUploadWatchdog();
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Converts the state enum to its name and matches "Fail" or "Error" with any casing; for
    /// example, a state named "Error" gives true and any name without either word gives false.
    /// </summary>
    private static bool IsUploadFailed(UploadFileItem? file)
    {
        if (file is null)
        {
            return false;
        }

        var state = file.State.ToString();
        return !string.IsNullOrWhiteSpace(state) &&
               (state.Contains("Fail", StringComparison.OrdinalIgnoreCase) ||
                state.Contains("Error", StringComparison.OrdinalIgnoreCase));
    }

    private void StartUploadWatchdog()
    {
        // Replacing any earlier watchdog keeps at most one armed.
        StopUploadWatchdog();
        // Timer callbacks run on a thread-pool thread, so the check and the change are marshalled
        // through InvokeAsync, where a completed upload cannot enter Processing between them.
        _uploadWatchdog = new System.Threading.Timer(_ => _ = InvokeAsync(() =>
        {
            // A completed or failed upload has already moved the phase on, so a late timeout is
            // ignored.
            if (Phase != ExcelImportPhase.Uploading)
            {
                return;
            }

            _failureTitle = "上传超时";
            _failureDetail = "文件上传长时间没有响应，请检查网络后重新选择文件。";
            Phase = ExcelImportPhase.Failed;
            StateHasChanged();
        }), null, UploadWatchdogMilliseconds, Timeout.Infinite);
    }

    private void StopUploadWatchdog()
    {
        _uploadWatchdog?.Dispose();
        _uploadWatchdog = null;
    }

    /// <summary>
    /// The watchdog is stopped first so a timeout cannot switch the dialog to Failed while the
    /// import runs.
    /// </summary>
    private async Task OnUploadCompletedAsync(UploadInfo uploadInfo)
    {
        StopUploadWatchdog();

        var sessionId = _sessionId;
        var fileKey = GetUploadedFileKey(uploadInfo);
        if (string.IsNullOrWhiteSpace(fileKey))
        {
            // A missing key is reported only if no newer session has taken over the dialog.
            if (sessionId == _sessionId)
            {
                SetFailure("上传失败", "未获取到上传文件信息，请重新选择文件后再导入。");
                _visible = true;
                StateHasChanged();
            }

            return;
        }

        if (sessionId != _sessionId)
        {
            return;
        }

        // The captured session id travels with the import so RunImportAsync can recognise its own
        // result later.
        await RunImportAsync(fileKey, sessionId);
    }

    /// <summary>上传完成后立即切换到「处理中」，边导入边计时；导入结束再转成功/失败。</summary>
    private async Task RunImportAsync(string fileKey, long sessionId)
    {
        // Processing is entered and rendered before the delegate is awaited, so the timer counts
        // during the import.
        EnterProcessing();

        try
        {
            if (ImportByFileKeyAsync is null)
            {
                SetFailure("导入失败", "当前页面未配置导入执行逻辑。");
                return;
            }

            // While this await is pending, the user can reopen the dialog or choose another file,
            // which raises _sessionId.
            var result = await ImportByFileKeyAsync(fileKey);
            // A session begun meanwhile (dialog reopened or a new file chosen) owns the dialog
            // now, so this stale result is dropped.
            if (sessionId != _sessionId)
            {
                return;
            }

            if (result is null)
            {
                SetFailure("导入失败", "未获取到导入结果，请稍后重试。");
                return;
            }

            if (result.IsSuccessful)
            {
                // A zero-length FileByte counts as no error file, so the footer offers no download
                // for it.
                _errorFile = result.FileByte is { Length: > 0 } ? result.FileByte : null;
                _hasErrorFile = _errorFile != null;
                _resultTips = result.ResultsTips;
                Phase = ExcelImportPhase.Succeeded;
            }
            else
            {
                _errorFile = result.FileByte is { Length: > 0 } ? result.FileByte : null;
                _hasErrorFile = _errorFile != null;
                // Blank tips from a failed validation fall back to a generic failure text.
                _resultTips = string.IsNullOrWhiteSpace(result.ResultsTips) ? "导入失败。" : result.ResultsTips;
                Phase = ExcelImportPhase.ValidationFailed;
            }
        }
        catch (Exception) when (sessionId != _sessionId)
        {
            // A stale import's failure is dropped like its result.
        }
        catch (UserFriendlyException ex)
        {
            // The message of a UserFriendlyException is shown unchanged as the failure detail.
            SetFailure("导入失败", ex.Message);
        }
        catch (Exception ex)
        {
            // Other exceptions show their message, or a generic retry text when the message is
            // blank.
            SetFailure("导入失败", string.IsNullOrWhiteSpace(ex.Message) ? "导入过程中发生异常，请稍后重试。" : ex.Message);
        }
        finally
        {
            // The timer is stopped on every exit path, including the early returns and exceptions
            // above. A stale run leaves it alone: BeginSession stopped its own, and a running timer
            // belongs to the new session.
            if (sessionId == _sessionId)
            {
                StopTimer();
            }
        }

        // Only the session that started this import may reopen and repaint the dialog. An older
        // run stays silent.
        if (sessionId == _sessionId)
        {
            // An import that finishes after the user closed the dialog reopens it, so the outcome
            // is still shown.
            _visible = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears every per-result field so a failure or error file from an earlier attempt in the
    /// Failed phase cannot show through. It then starts the elapsed-time timer and renders.
    /// </summary>
    private void EnterProcessing()
    {
        StopUploadWatchdog();
        Phase = ExcelImportPhase.Processing;
        _processingStartedAt = DateTime.Now;
        _elapsedSeconds = 0;
        _errorFile = null;
        _hasErrorFile = false;
        _failureTitle = null;
        _failureDetail = null;
        _resultTips = null;
        StartTimer();
        StateHasChanged();
    }

    private void BeginSession()
    {
        // Every session id captured earlier now differs from _sessionId, which marks their pending
        // work as stale.
        _sessionId++;
        // A running timer belongs to the previous session and is stopped here.
        StopTimer();
    }

    private void StartTimer()
    {
        StopTimer();
        // The first tick comes after 500 ms and then every 500 ms. The callback runs on a
        // thread-pool thread and repaints only through InvokeAsync.
        _timer = new System.Threading.Timer(_ =>
        {
            if (Phase != ExcelImportPhase.Processing)
            {
                return;
            }

            // Rounds the elapsed time, so 12.4 s shows as 12; Math.Round uses banker's rounding,
            // so 2.5 s shows as 2.
            _elapsedSeconds = (int)Math.Round((DateTime.Now - _processingStartedAt).TotalSeconds);
            _ = InvokeAsync(StateHasChanged);
        }, null, 500, 500);
    }

    private void StopTimer()
    {
        _timer?.Dispose();
        _timer = null;
    }

    /// <summary>
    /// Only sets state; callers call StateHasChanged themselves when they need a repaint.
    /// </summary>
    private void SetFailure(string title, string detail)
    {
        _failureTitle = title;
        _failureDetail = detail;
        Phase = ExcelImportPhase.Failed;
    }

    private async Task DownloadErrorFileAsync()
    {
        // Does nothing unless a non-empty error workbook is held.
        if (_errorFile is not { Length: > 0 })
        {
            return;
        }

        await TryCatchAsync(async () =>
        {
            var baseName = string.IsNullOrWhiteSpace(_fileName) ? "导入结果" : Path.GetFileNameWithoutExtension(_fileName);
            var ext = ResolveWorkbookExtension(_fileName, _errorFile);
            // The name is built from the uploaded file's base name, or a default label, plus a
            // fixed suffix, a yyyyMMddHHmmss timestamp and the detected extension.
            var fileName = $"{baseName}（错误原因）{DateTime.Now:yyyyMMddHHmmss}{ext}";
            await SaveAsFileAsync(fileName, _errorFile);
        }, false, true);
    }

    /// <summary>
    /// Reads the first two bytes when the array is longer than four bytes. 'P','K' gives ".xlsx"
    /// and 0xD0,0xCF gives ".xls". Any other case falls back to the source file's extension, and
    /// then to ".xlsx". For example, 'P','K' bytes with "data.xls" give ".xlsx", other bytes with
    /// "data.xls" give ".xls", and a null name gives ".xlsx".
    /// </summary>
    private static string ResolveWorkbookExtension(string? sourceFileName, byte[]? workbookBytes)
    {
        if (workbookBytes is { Length: > 4 })
        {
            if (workbookBytes[0] == (byte)'P' && workbookBytes[1] == (byte)'K')
            {
                return ".xlsx";
            }

            if (workbookBytes[0] == 0xD0 && workbookBytes[1] == 0xCF)
            {
                return ".xls";
            }
        }

        var sourceExt = string.IsNullOrWhiteSpace(sourceFileName) ? null : Path.GetExtension(sourceFileName);
        return string.IsNullOrWhiteSpace(sourceExt) ? ".xlsx" : sourceExt;
    }

    private Task CloseAsync()
    {
        // Only hides the dialog; phase and results stay until OpenImportDialogAsync resets them.
        _visible = false;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>跳转到导入任务中心（仅当配置了 ImportTaskCenterUrl 时才渲染该按钮）。</summary>
    private Task OpenImportTaskCenterAsync()
    {
        if (string.IsNullOrWhiteSpace(ImportTaskCenterUrl))
        {
            return Task.CompletedTask;
        }

        // The dialog is hidden before navigating to the configured address.
        _visible = false;
        NavigationManager.NavigateTo(ImportTaskCenterUrl);
        return Task.CompletedTask;
    }

    private static string? GetUploadedFileKey(UploadInfo uploadInfo)
    {
        // The response may be absent, and any blank text yields no key.
        var response = uploadInfo?.File?.Response?.ToString();
        if (string.IsNullOrWhiteSpace(response))
        {
            return null;
        }

        // The response must be a JSON array. Web options read property names case-insensitively.
        // The first entry with a non-blank Key wins, and an empty array or any other body yields
        // null.
        try
        {
            var uploadFiles = JsonSerializer.Deserialize<List<UploadFileInfo>>(response, JsonSerializerOptions.Web);
            return uploadFiles?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Key))?.Key;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public override async ValueTask DisposeAsync()
    {
        // Both timers are disposed before the base cleanup so no callback fires on a disposed
        // component.
        StopTimer();
        StopUploadWatchdog();
        await base.DisposeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Popover>(0);
        // The popover opens on click and holds the template download and import buttons.
        builder.AddComponentParameter(1, "Trigger", new[] { Trigger.Click });
        builder.AddComponentParameter(2, "ContentTemplate", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "twill");

            content.OpenElement(5, "div");
            content.AddMarkupContent(6, "<h4>下载Excel模板：</h4>");
            content.OpenComponent<FluentButton>(7);
            content.AddComponentParameter(8, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDownloadExcelTemplate.InvokeAsync()));
            content.AddComponentParameter(9, "ChildContent", (RenderFragment)(downloadButton =>
            {
                downloadButton.OpenComponent<Icon>(10);
                downloadButton.AddComponentParameter(11, "Type", IconType.Outline.Download);
                downloadButton.CloseComponent();
                downloadButton.AddContent(12, (string)L["Action:DownloadExcelTemplate"]);
            }));
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(13, "div");
            content.AddMarkupContent(14, "<h4>导入Excel数据：</h4>");
            content.OpenComponent<FluentButton>(15);
            content.AddComponentParameter(16, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenImportDialogAsync));
            content.AddComponentParameter(17, "ChildContent", (RenderFragment)(importButton =>
            {
                importButton.OpenComponent<Icon>(18);
                importButton.AddComponentParameter(19, "Type", IconType.Outline.Upload);
                importButton.CloseComponent();
                importButton.AddContent(20, (string)L["Action:ExcelImport"]);
            }));
            content.CloseComponent();
            content.CloseElement();

            content.CloseElement();
        }));
        // The trigger button is the popover's child content.
        builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(trigger =>
        {
            trigger.OpenComponent<FluentButton>(22);
            trigger.AddComponentParameter(23, "ChildContent", (RenderFragment)(triggerButton =>
            {
                triggerButton.AddContent(24, (string)L["Action:ExcelImport"]);
            }));
            trigger.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Modal>(25);
        builder.AddComponentParameter(26, "Width", (OneOf<string, double>)440d);
        builder.AddComponentParameter(27, "Title", DialogTitle);
        builder.AddComponentParameter(28, "Centered", true);
        // A mask click cannot close the dialog; closing goes through the footer button or the
        // modal's own controls.
        builder.AddComponentParameter(29, "MaskClosable", false);
        builder.AddComponentParameter(30, "BodyStyle", "padding: 0;");
        builder.AddComponentParameter(31, "Footer", (OneOf<string, RenderFragment>)DialogFooter);
        builder.AddComponentParameter(32, "Visible", _visible);
        // Writes the modal's own visibility changes back to _visible so the next render does not
        // reopen it.
        builder.AddComponentParameter(33, "VisibleChanged",
            EventCallback.Factory.Create<bool>(this, (bool value) => _visible = value));
        builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(dialog =>
        {
            dialog.OpenElement(35, "div");
            dialog.AddAttribute(36, "class", "ei-dialog");

            dialog.OpenElement(37, "div");
            dialog.AddAttribute(38, "class", "ei-header");
            dialog.AddAttribute(39, "style", HeaderBackgroundStyle);
            dialog.AddAttribute(40, "role", "img");
            dialog.AddAttribute(41, "aria-label", PhaseTitle);
            dialog.OpenElement(42, "div");
            dialog.AddAttribute(43, "class", "ei-header-pattern");
            dialog.AddAttribute(44, "style", HeaderPatternStyle);
            dialog.CloseElement();
            dialog.CloseElement();

            dialog.OpenElement(45, "div");
            dialog.AddAttribute(46, "class", "ei-body");

            dialog.OpenElement(47, "div");
            dialog.AddAttribute(48, "class", "ei-title");
            dialog.AddContent(49, PhaseTitle);
            dialog.CloseElement();

            dialog.OpenElement(50, "div");
            dialog.AddAttribute(51, "class", "ei-desc");
            dialog.AddContent(52, DialogDescription);
            dialog.CloseElement();

            if (!string.IsNullOrWhiteSpace(FileNameText))
            {
                dialog.OpenElement(53, "div");
                dialog.AddAttribute(54, "class", "ei-file");
                dialog.AddContent(55, FileNameText);
                dialog.CloseElement();
            }

            // The drop zone returns in the Failed phase so another file can be chosen, which
            // starts a new session through OnUploadChangedAsync.
            if (Phase is ExcelImportPhase.Idle or ExcelImportPhase.Failed)
            {
                dialog.OpenElement(56, "div");
                dialog.AddAttribute(57, "class", "ei-drop");
                dialog.OpenComponent<Upload>(58);
                dialog.AddComponentParameter(59, "Action", UploadServiceUrl);
                dialog.AddComponentParameter(60, "Name", "files");
                dialog.AddComponentParameter(61, "Accept", ".xlsx,.xls");
                dialog.AddComponentParameter(62, "Drag", true);
                dialog.AddComponentParameter(63, "ShowUploadList", false);
                dialog.AddComponentParameter(64, "OnChange",
                    EventCallback.Factory.Create<UploadInfo>(this, OnUploadChangedAsync));
                dialog.AddComponentParameter(65, "OnSingleCompleted",
                    EventCallback.Factory.Create<UploadInfo>(this, OnUploadCompletedAsync));
                dialog.AddComponentParameter(66, "ChildContent", (RenderFragment)(drop =>
                {
                    drop.AddMarkupContent(67, "<p class=\"ei-drop-title\">将 Excel 拖到此处或点击选择文件</p>");
                }));
                dialog.CloseComponent();
                dialog.CloseElement();
            }
            else if (Phase == ExcelImportPhase.Uploading)
            {
                // Animated dots stand in for the drop zone while the file uploads.
                dialog.AddMarkupContent(68, "<div class=\"ei-dots\"><i></i><i></i><i></i></div>");
            }
            else if (Phase == ExcelImportPhase.Processing)
            {
                // A moving bar stands in for the drop zone while the import runs.
                dialog.AddMarkupContent(69, "<div class=\"ei-flowbar\"><i></i></div>");
            }

            dialog.CloseElement();
            dialog.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Footer buttons depend on the phase; the close button is always rendered last.
    /// </summary>
    private RenderFragment DialogFooter => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; justify-content: flex-end; gap: 8px;");

        // The error workbook can be downloaded only in the ValidationFailed and Failed phases;
        // after a success, _hasErrorFile affects only the header colors.
        if (_hasErrorFile && Phase is (ExcelImportPhase.ValidationFailed or ExcelImportPhase.Failed))
        {
            builder.OpenComponent<FluentButton>(2);
            builder.AddComponentParameter(3, "Appearance", "primary");
            builder.AddComponentParameter(4, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, DownloadErrorFileAsync));
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(button => button.AddContent(6, "下载错误文件")));
            builder.CloseComponent();
        }

        // The task center link appears only after a success and only when a URL is configured.
        if (Phase == ExcelImportPhase.Succeeded && !string.IsNullOrWhiteSpace(ImportTaskCenterUrl))
        {
            builder.OpenComponent<FluentButton>(7);
            builder.AddComponentParameter(8, "Appearance", "primary");
            builder.AddComponentParameter(9, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, OpenImportTaskCenterAsync));
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(button => button.AddContent(11, "查看导入任务")));
            builder.CloseComponent();
        }

        builder.OpenComponent<FluentButton>(12);
        builder.AddComponentParameter(13, "OnClick",
            EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(button => button.AddContent(15, "关闭")));
        builder.CloseComponent();

        builder.CloseElement();
    };
}
