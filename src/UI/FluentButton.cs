/*
 * Renders an AntDesign Button inside a span. It turns the string Appearance and Size parameters
 * into AntDesign's ButtonType and ButtonSize, merges the pixel Radius into Style, and passes the
 * rest through unchanged.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 按钮：以 Appearance（default / primary / text）和 Size（small / medium）描述外观的 AntDesign 按钮
/// </summary>
public class FluentButton : ComponentBase
{
    /// <summary>
    /// Any value other than primary or text, including a misspelling, renders as
    /// ButtonType.Default.
    /// </summary>
    [Parameter] public string Appearance { get; set; } = "default";
    /// <summary>
    /// Only the exact value small changes the size; large or Small render as the default size.
    /// </summary>
    [Parameter] public string Size { get; set; } = "medium";
    [Parameter] public bool Loading { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? Style { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// 圆角，单位 px
    /// </summary>
    [Parameter] public string? Radius { get; set; }

    [Parameter] public EventCallback<MouseEventArgs> OnClick { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Button takes no title attribute, so the tip sits on a wrapping span.
        builder.OpenElement(0, "span");
        // A null Title is left out of the markup because Blazor drops attributes whose value is
        // null.
        builder.AddAttribute(1, "title", Title);
        // The sequence numbers are fixed constants, as Blazor's diffing matches frames by them
        // between renders.
        builder.OpenComponent<Button>(2);
        builder.AddComponentParameter(3, "Type", Appearance switch
        {
            "primary" => ButtonType.Primary,
            "text" => ButtonType.Text,
            _ => ButtonType.Default
        });
        builder.AddComponentParameter(4, "Size", Size == "small" ? ButtonSize.Small : ButtonSize.Default);
        builder.AddComponentParameter(5, "Loading", Loading);
        builder.AddComponentParameter(6, "Disabled", Disabled);
        builder.AddComponentParameter(7, "Class", Class);
        // The radius goes first, so a border-radius inside Style overrides it. For example, Radius
        // 8 with Style color:red gives border-radius:8px;color:red.
        builder.AddComponentParameter(8, "Style", string.IsNullOrWhiteSpace(Radius) ? Style : $"border-radius:{Radius}px;{Style}");
        builder.AddComponentParameter(9, "Id", Id);
        builder.AddComponentParameter(10, "OnClick", OnClick);
        builder.AddComponentParameter(11, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
