/*
 * Renders a text-style button with a copy icon. When clicked, it passes Text to the JavaScript
 * function copyClipboard and, unless ShowMessage is false, shows a success or error message based
 * on the boolean the script returns. The tooltip and the default label both come from the
 * "Action:Copy" entry of the localization resource chosen in the constructor.
 */
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.Foundation;
using OneOf;

namespace Oblalix.Web.UI;

/// <summary>
/// 一键复制按钮
/// </summary>
public class CopyTextButton : WeComponentBase
{
    [Inject]
    private MessageService MessageService { get; set; }

    [Inject]
    private IJSRuntime JS { get; set; }

    /// <summary>
    /// 复制的文本内容
    /// </summary>
    [Parameter]
    public string? Text { get; set; }

    /// <summary>
    /// 显示成功或失败消息提示
    /// </summary>
    [Parameter]
    public bool ShowMessage { get; set; } = true;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    public CopyTextButton()
    {
        // Points L at BaseLocalizationResource, so "Action:Copy" and the two tip keys resolve
        // there.
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "Appearance", "text");
        builder.AddComponentParameter(2, "Class", "copy-text-btn");
        builder.AddComponentParameter(3, "Style", "height:22px;border:none;");
        builder.AddComponentParameter(4, "Title", (string)L["Action:Copy"]);
        // The callback is created with this as its receiver, so the button re-renders after
        // CopyAsync completes.
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(buttonContent =>
        {
            buttonContent.AddMarkupContent(7, "<svg class=\"copy-text-icon\" width=\"12\" height=\"12\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><rect x=\"9\" y=\"9\" width=\"13\" height=\"13\" rx=\"2\"></rect> <path d=\"M5 15H4a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2h9a2 2 0 0 1 2 2v1\"></path></svg>");
            // Caller-supplied content replaces the localized label, but the icon is still rendered
            // before it.
            if (ChildContent != null)
            {
                buttonContent.AddContent(8, ChildContent);
            }
            else
            {
                buttonContent.AddContent(9, (string)L["Action:Copy"]);
            }
        }));
        builder.CloseComponent();
    }

    private async Task CopyAsync()
    {
        // Null, empty or whitespace-only text returns before any script call, so no message is
        // shown either.
        if (string.IsNullOrWhiteSpace(Text))
        {
            return;
        }

        var isSuccess = await JS.InvokeAsync<bool>("copyClipboard", Text);

        // With ShowMessage false the copy still runs; only the notice is skipped.
        if (!ShowMessage)
        {
            return;
        }

        if (isSuccess)
        {
            MessageService.Success(L["Tips:CopySucceeded"].ToString());
        }
        else
        {
            MessageService.Error(L["Tips:CopyFailed"].ToString());
        }
    }
}
