/*
 * Code-behind for an image upload component that turns the upload server's JSON reply into
 * UploadFileInfo entries and keeps them in the two-way bound ImageUrls list. OnUploadCompleted
 * parses each finished upload, appends entries until MaxCount is reached, then raises
 * ImageUrlsChanged and re-renders. RemoveImage takes entries out the same way. ResolveImageUrl
 * prefixes stored relative paths with the configured gateway address for display.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oblalix.Web.Foundation;
using System.Text.Json;

namespace Oblalix.Web.UI;

public partial class ImageUploader : ComponentBase
{
    [Inject] ILogger<ImageUploader> Logger { get; set; }
    [Inject] IOptions<AppOptions> AppOptions { get; set; }

    // 上传后返回的文件信息列表(可绑定)
    // 支持多张图片,使用UploadFileInfo模型
    [Parameter]
    public List<UploadFileInfo> ImageUrls { get; set; }

    // 绑定变更回调
    [Parameter]
    public EventCallback<List<UploadFileInfo>> ImageUrlsChanged { get; set; }

    // 上传分类(如 archive/drawing/signature 等)
    [Parameter]
    public string CategoryId { get; set; }

    // 上传按钮区域显示模式
    [Parameter]
    public ImageUploadMode DisplayMode { get; set; } = ImageUploadMode.None;

    // 自定义占位内容（DisplayMode=Card 时，替换默认的 SvgPlus 图标和文本）
    [Parameter]
    public RenderFragment PlaceholderContent { get; set; }

    // 是否支持多选(单选时只返回第一个文件)
    [Parameter]
    public bool Multiple { get; set; }

    // 上传按钮/卡片显示文案（默认"上传图片"，可改为"上传附件"等）
    [Parameter]
    public string UploadButtonText { get; set; } = "上传图片";

    // 提示文字（显示在图片列表/按钮下方）
    [Parameter]
    public string HintText { get; set; }

    // 卡片图片右上角删除按钮是否显示（默认显示）
    [Parameter]
    public bool ShowDeleteButton { get; set; } = true;

    // 卡片模式空状态点击按钮的内部 ID
    private string _cardButtonId = $"upload-card-{Guid.NewGuid():N}";

    // 最大数量（单张/多张上传限制，默认 1）
    [Parameter]
    public int MaxCount { get; set; } = 1;

    // 卡片宽度（默认 200）
    [Parameter]
    public int Width { get; set; } = 200;

    // 卡片高度（默认 200）
    [Parameter]
    public int Height { get; set; } = 200;

    /// <summary>
    /// Returns null rather than an empty dictionary when no category is set, so the upload request
    /// carries either a single categoryId entry or no extra data.
    /// </summary>
    private Dictionary<string, object> BuildUploadData()
    {
        if (!string.IsNullOrWhiteSpace(CategoryId))
        {
            return new Dictionary<string, object> { ["categoryId"] = CategoryId };
        }
        return null;
    }

    private async Task OnUploadCompleted(UploadInfo uploadInfo)
    {
        if (uploadInfo?.File == null) return;

        try
        {
            // 获取服务器响应（文件网关返回上传文件信息列表 JSON）
            var response = uploadInfo.File.Response;
            if (response == null) return;

            // Response is held as an object, so its string form is what gets parsed as the JSON
            // list.
            string json = response.ToString();
            if (string.IsNullOrWhiteSpace(json)) return;

            // 反序列化为 List<UploadFileInfo>
            var fileInfos = JsonSerializer.Deserialize<List<UploadFileInfo>>(
                json,
                JsonSerializerOptions.Web);

            // 过滤掉 Url 为空的项
            var validFiles = fileInfos?.Where(x => !string.IsNullOrWhiteSpace(x.Url)).ToList();
            // Example: with MaxCount 3, two images already bound and two valid files returned,
            // remainingCount is 1, so only the first new file is kept. When the list is already
            // full, the whole batch is dropped without notice.
            if (validFiles?.Count > 0)
            {
                // 追加到现有列表
                var currentList = ImageUrls ?? new List<UploadFileInfo>();
                var remainingCount = MaxCount - currentList.Count;
                if (remainingCount <= 0) return;

                currentList.AddRange(validFiles.Count <= remainingCount ? validFiles : validFiles.Take(remainingCount));

                ImageUrls = currentList;
                await ImageUrlsChanged.InvokeAsync(ImageUrls);
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            // A parse failure is only logged, and the bound list stays as it was.
            Logger.LogWarning(ex, "解析上传响应失败");
        }
    }

    private async Task RemoveImage(UploadFileInfo fileInfo)
    {
        if (ImageUrls == null) return;

        ImageUrls.Remove(fileInfo);
        // An emptied list is reported as null, the same state as before any upload.
        ImageUrls = ImageUrls.Count > 0 ? ImageUrls : null;
        await ImageUrlsChanged.InvokeAsync(ImageUrls);
        StateHasChanged();
    }

    /// <summary>
    /// 将相对路径拼接为完整URL（网关地址开头）
    /// </summary>
    private string ResolveImageUrl(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return string.Empty;

        // Example: a gateway of "gw/" and a path of "/a.png" give "gw/a.png". No slash is
        // inserted, so paths are expected to begin with one. A blank gateway leaves the path
        // unchanged.
        var gatewayUrl = AppOptions.Value.GatewayUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(gatewayUrl)) return path;

        return gatewayUrl + path;
    }
}
