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
        // Lets L["Action:More"] resolve against BaseLocalizationResource.
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "more-action-btn-wrap");
        // The tooltip sits on the wrapping div rather than on the button itself.
        __builder.AddAttribute(2, "title", (string)L["Action:More"]);
        __builder.OpenComponent<FluentButton>(4);
        // HasBorder switches between the bordered default appearance and the borderless text
        // appearance.
        __builder.AddComponentParameter(5, "Appearance", HasBorder ? "default" : "text");
        __builder.AddComponentParameter(6, "Size", "small");
        __builder.AddComponentParameter(7, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<SvgMore>(8);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
