/*
 * Renders a primary FluentButton inside a Tooltip whose eye icon and hint follow the Hidden flag,
 * and forwards clicks to OnClick. The parent owns the state and must flip Hidden itself.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Oblalix.Web.UI;

/// <summary>
/// 列显示/隐藏切换按钮
/// </summary>
public class ColumnToggleButton : ComponentBase
{
    /// <summary>
    /// 是否隐藏列
    /// </summary>
    [Parameter]
    public bool Hidden { get; set; }

    /// <summary>
    /// 点击事件回调
    /// </summary>
    [Parameter]
    public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The hint names the action a click will perform: with columns hidden it offers to show
        // more, otherwise to hide them.
        var tip = Hidden ? "显示更多列" : "隐藏更多列";

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "title", tip);
        builder.OpenComponent<Tooltip>(2);
        builder.AddComponentParameter(3, "Title", tip);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(tooltipContent =>
        {
            tooltipContent.OpenComponent<FluentButton>(5);
            tooltipContent.AddComponentParameter(6, "Appearance", "primary");
            tooltipContent.AddComponentParameter(7, "Radius", "2");
            // The mouse arguments are dropped and the parameterless OnClick is awaited.
            tooltipContent.AddComponentParameter(8, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick.InvokeAsync()));
            tooltipContent.AddAttribute(9, "ChildContent", (RenderFragment)(buttonContent =>
            {
                buttonContent.OpenComponent<Icon>(10);
                // Hidden shows the open eye; visible shows the crossed-out eye.
                buttonContent.AddComponentParameter(11, "Type", Hidden ? IconType.Outline.Eye : IconType.Outline.EyeInvisible);
                buttonContent.CloseComponent();
            }));
            tooltipContent.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
