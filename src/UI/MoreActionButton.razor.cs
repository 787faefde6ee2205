/*
 * Renders a small button showing the SvgMore icon inside a wrapper div whose title is the
 * localized "Action:More" text. HasBorder chooses the button appearance.
 */
using Oblalix.Web.Foundation;
using OneOf;

namespace Oblalix.Web.UI;

/// <summary>
/// 更多操作按钮
/// </summary>
public class MoreActionButton : WeComponentBase
{
    /// <summary>
    /// 是否显示边框
    /// </summary>
    [Parameter]
    public bool HasBorder { get; set; }

    public MoreActionButton()
    {
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "more-action-btn-wrap");
        builder.AddAttribute(2, "title", (string)L["Action:More"]);
        builder.OpenComponent<FluentButton>(4);
        // HasBorder defaults to false, which gives the borderless "text" look; true gives
        // "default".
        builder.AddComponentParameter(5, "Appearance", HasBorder ? "default" : "text");
        builder.AddComponentParameter(6, "Size", "small");
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(buttonContent =>
        {
            buttonContent.OpenComponent<SvgMore>(8);
            buttonContent.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
