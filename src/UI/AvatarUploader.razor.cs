/*
 * Renders a circular avatar with an overlay that uploads a new image or clears the current one,
 * and keeps no copy of the path itself. The image shown is AvatarUrl joined to the configured
 * gateway. An AntDesign Upload posts the chosen file to the configured upload URL, and
 * OnUploadCompleted reads the JSON reply and passes the first returned URL out through
 * AvatarUrlChanged. The new picture appears only after the parent passes that value back into
 * AvatarUrl.
 */
using System.Text.Json;

using AntDesign;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

/// <summary>
/// 头像上传（蒙层两个按钮：左 - 图标更换 / 右 - 图标移除；点击头像弹出，触屏兼容）
/// 用法：<AvatarUploader @bind-AvatarUrl="@vm.Avatar" CategoryId="@vm.ResourceCategoryId" />
/// 上传成功后由父组件持久化传来的路径，组件本身不再保存
/// </summary>
public class AvatarUploader : ComponentBase
{
    /// <summary>
    /// 头像路径，用于 @bind 双向绑定
    /// </summary>
    [Parameter]
    public string AvatarUrl { get; set; }

    /// <summary>
    /// 路径变化回调（@bind-AvatarUrl 用）
    /// </summary>
    [Parameter]
    public EventCallback<string> AvatarUrlChanged { get; set; }

    /// <summary>
    /// 传给上传接口的 categoryId（与资源目录 id 对应）
    /// </summary>
    [Parameter]
    public string CategoryId { get; set; }

    /// <summary>
    /// 头像边长，单位 px（默认 96）
    /// </summary>
    [Parameter]
    public int Size { get; set; } = 96;

    /// <summary>
    /// 无头像时显示的首字（如用户名首字）
    /// </summary>
    [Parameter]
    public string Initial { get; set; }

    /// <summary>
    /// 是否显示蒙层移除按钮（默认显示；只读场景可关掉）
    /// </summary>
    [Parameter]
    public bool ShowDeleteButton { get; set; } = true;

    [Inject]
    private ModalService ModalService { get; set; }

    [Inject]
    private ILogger<AvatarUploader> Logger { get; set; }

    /// <summary>
    /// AppOptions supplies GatewayUrl for building image addresses and UploadUrl for the upload
    /// target.
    /// </summary>
    [Inject]
    private IOptions<AppOptions> AppOptions { get; set; }

    // 触屏兼容：点击头像切换蒙层显隐（.is-overlay-open）；鼠标设备靠 hover 显示蒙层
    private bool _overlayOpen;
    /// <summary>
    /// Flipping the flag inside an event handler is enough to re-render, because callbacks created
    /// with this component as receiver trigger a render afterwards.
    /// </summary>
    private void ToggleOverlay() => _overlayOpen = !_overlayOpen;

    /// <summary>
    /// 实际展示用的头像地址（已拼接网关前缀）
    /// </summary>
    private string ResolvedUrl => ResolveImageUrl(AvatarUrl);

    /// <summary>
    /// 图片路径解析：网关地址为空时原样返回，否则拼接网关前缀
    /// </summary>
    private string ResolveImageUrl(string path)
    {
        // A blank path yields an empty string, which BuildRenderTree treats as having no avatar,
        // so it shows the initial placeholder instead.
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        // Trailing slashes are trimmed and no separator is inserted, so a gateway of 'base/' and a
        // path of '/a.png' give 'base/a.png'; a path without a leading slash is joined directly
        // onto the gateway.
        var gateway = AppOptions.Value.GatewayUrl?.TrimEnd('/');
        if (string.IsNullOrWhiteSpace(gateway))
        {
            return path;
        }

        return gateway + path;
    }

    /// <summary>
    /// 上传成功响应为 JSON 数组，
    /// 反序列化取第一个带 Url 的文件并通知父组件绑定
    /// </summary>
    private async Task OnUploadCompleted(UploadInfo uploadInfo)
    {
        // A missing upload info, file or response leaves the bound URL unchanged.
        if (uploadInfo?.File?.Response == null)
        {
            return;
        }

        var raw = uploadInfo.File.Response.ToString();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return;
        }

        try
        {
            // The Web serializer options read camelCase or differently cased property names into
            // UploadFileInfo; a reply that is not a JSON array of objects throws and is handled
            // below.
            var files = JsonSerializer.Deserialize<List<UploadFileInfo>>(raw, JsonSerializerOptions.Web);
            // Entries with a blank Url are skipped; if none has one, or the array is empty, the
            // parent is not notified.
            var first = files?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Url));
            if (first != null)
            {
                // AvatarUrl is not set here, so without a two-way binding or a handler in the
                // parent the uploaded image never shows.
                await AvatarUrlChanged.InvokeAsync(first.Url);
            }
        }
        catch (Exception ex)
        {
            // Parse failures are logged as warnings and swallowed, so a bad reply keeps the old
            // avatar and no error reaches the user.
            Logger.LogWarning(ex, "解析头像上传响应失败");
        }
    }

    /// <summary>
    /// 组装上传附加字段（categoryId 传给上传接口）
    /// </summary>
    private Dictionary<string, object> BuildUploadData()
    {
        // With no CategoryId, null is passed as the Upload Data parameter, so no categoryId field
        // is sent with the file.
        if (string.IsNullOrWhiteSpace(CategoryId))
        {
            return null;
        }

        return new Dictionary<string, object> { ["categoryId"] = CategoryId };
    }

    /// <summary>
    /// 移除头像（蒙层右半边）：确认后清空路径并通知父组件（不删除已上传的文件）
    /// </summary>
    private async Task RemoveAvatarAsync()
    {
        var confirmed = await ModalService.ConfirmAsync(new ConfirmOptions
        {
            Title = "移除头像",
            Content = "确定要移除当前头像吗？",
            OkText = "确定",
            CancelText = "取消",
            OkButtonProps = new ButtonProps { Danger = true },
        });

        // Cancelling the dialog leaves the avatar untouched; confirming sends null, which renders
        // as the placeholder once the parent binds it back.
        if (confirmed)
        {
            await AvatarUrlChanged.InvokeAsync(null);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Presence is judged on the resolved URL, so a whitespace-only AvatarUrl counts as no
        // avatar.
        var hasAvatar = !string.IsNullOrEmpty(ResolvedUrl);
        var showDelete = hasAvatar && ShowDeleteButton;
        // Each half gets half the size when both buttons show, otherwise the upload half fills the
        // circle: Size 96 gives '48' or '96', Size 97 gives '48.5'. The invariant culture keeps a
        // dot as the decimal point in any locale.
        var halfWidth = (showDelete ? Size / 2d : Size).ToString(System.Globalization.CultureInfo.InvariantCulture);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: inline-flex; align-items: center; gap: 12px;");

        builder.OpenElement(2, "div");
        // The is-overlay-open class is what the touch-device CSS rule below keys on to reveal the
        // overlay.
        builder.AddAttribute(3, "class", "avatar-uploader-wrap " + (_overlayOpen ? "is-overlay-open" : null));
        builder.AddAttribute(4, "style", "position: relative; width: " + Size + "px; height: " + Size + "px; border-radius: 50%; overflow: hidden; flex: none;");
        // Clicks anywhere in the circle, including on the overlay halves, bubble up to this
        // handler, so each tap flips the overlay between shown and hidden.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOverlay));

        // The two branches use different sequence numbers (6 to 9 and 10 to 13) so the render diff
        // can tell which branch was emitted.
        if (hasAvatar)
        {
            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", ResolvedUrl);
            builder.AddAttribute(8, "alt", "头像");
            builder.AddAttribute(9, "style", "width: 100%; height: 100%; object-fit: cover; display: block; pointer-events: none;");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "avatar-uploader-empty");
            // The initial's font is 40 percent of the size, so 96 gives 38.4px.
            builder.AddAttribute(12, "style", "width: 100%; height: 100%; font-size: " + (Size * 0.4).ToString(System.Globalization.CultureInfo.InvariantCulture) + "px;");
            builder.AddContent(13, Initial);
            builder.CloseElement();
        }

        // 蒙层：左半边上传/更换，右半边移除
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "avatar-uploader-overlay");

        builder.OpenComponent<Upload>(16);
        builder.AddComponentParameter(17, "Action", AppOptions?.Value?.UploadUrl ?? "");
        builder.AddComponentParameter(18, "Name", "files");
        // The built-in file list is hidden; the only feedback is the avatar changing after a
        // successful upload.
        builder.AddComponentParameter(19, "ShowUploadList", false);
        builder.AddComponentParameter(20, "OnSingleCompleted",
            EventCallback.Factory.Create<UploadInfo>(this, info => OnUploadCompleted(info)));
        builder.AddComponentParameter(21, "Accept", ".jpg,.jpeg,.png,.gif,.bmp,.webp");
        builder.AddComponentParameter(22, "Data", BuildUploadData());
        // The upload trigger is the left half of the overlay, sized with halfWidth and the full
        // height.
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(uploadContent =>
        {
            uploadContent.OpenElement(24, "div");
            uploadContent.AddAttribute(25, "class", "avatar-uploader-half");
            uploadContent.AddAttribute(26, "style", "width: " + halfWidth + "px; height: " + Size + "px;");
            uploadContent.AddAttribute(27, "title", hasAvatar ? "更换头像" : "上传头像");
            uploadContent.OpenComponent<SvgUpload>(28);
            uploadContent.AddComponentParameter(29, "Width", "16");
            uploadContent.AddComponentParameter(30, "Height", "16");
            uploadContent.AddComponentParameter(31, "Color", "#fff");
            uploadContent.CloseComponent();
            uploadContent.CloseElement();
        }));
        builder.CloseComponent();

        if (showDelete)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "avatar-uploader-half avatar-uploader-half-delete");
            builder.AddAttribute(34, "style", "width: " + halfWidth + "px; height: " + Size + "px;");
            builder.AddAttribute(35, "title", "移除头像");
            // Clicking delete runs the confirmation flow; the click also bubbles to the wrapper
            // and toggles the overlay.
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAvatarAsync));
            builder.OpenComponent<SvgClose>(37);
            builder.AddComponentParameter(38, "Width", "16");
            builder.AddComponentParameter(39, "Height", "16");
            builder.AddComponentParameter(40, "Color", "#fff");
            builder.AddComponentParameter(41, "StrokeWidth", "1.5");
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(42, "\r\n\r\n");
        // The style block is emitted with every instance. The overlay stays transparent and
        // ignores the pointer until it is hovered with a fine pointer, or until is-overlay-open is
        // set on touch or coarse-pointer devices.
        builder.AddMarkupContent(43, """
            <style>
                /* 蒙层默认隐藏：
                   鼠标设备 hover 显示；触屏设备点击头像才显示（.is-overlay-open），不再常驻遮挡头像 */
                .avatar-uploader-overlay {
                    position: absolute;
                    inset: 0;
                    display: flex;
                    opacity: 0;
                    pointer-events: none;
                    transition: opacity .2s ease;
                }

                @media (hover: hover) and (pointer: fine) {
                    .avatar-uploader-wrap:hover .avatar-uploader-overlay {
                        opacity: 1;
                        pointer-events: auto;
                    }
                }

                @media (hover: none), (pointer: coarse) {
                    .avatar-uploader-wrap.is-overlay-open .avatar-uploader-overlay {
                        opacity: 1;
                        pointer-events: auto;
                    }
                }

                /* 无头像占位：PS 画布语义（白底 + 12px 透明棋盘格），首字深灰 #606266 */
                .avatar-uploader-empty {
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    background-color: #fff;
                    background-image:
                        linear-gradient(45deg, #e3e7ec 25%, transparent 25%, transparent 75%, #e3e7ec 75%),
                        linear-gradient(45deg, #e3e7ec 25%, transparent 25%, transparent 75%, #e3e7ec 75%);
                    background-size: 12px 12px;
                    background-position: 0 0, 6px 6px;
                    box-shadow: inset 0 0 0 1px rgba(0, 0, 0, .06);
                    color: #606266;
                    font-weight: 500;
                    user-select: none;
                }

                /* 左右两个操作区：各占一半（宽度由内联 style 控制） */
                .avatar-uploader-half {
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    background: rgba(0, 0, 0, .45);
                    cursor: pointer;
                    transition: background .2s ease;
                }

                .avatar-uploader-half:hover {
                    background: rgba(0, 0, 0, .7);
                }

                /* 左右两半之间的细分隔线 */
                .avatar-uploader-half-delete {
                    border-left: 1px solid rgba(255, 255, 255, .35);
                }
            </style>
            """);
    }
}
