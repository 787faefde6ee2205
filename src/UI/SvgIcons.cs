/*
 * Renders small stroke icons as raw SVG markup. SvgIconBase writes the svg element with a 24×24
 * view box and the size, colour and stroke parameters, and each subclass supplies only its inner
 * shapes.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 内联 SVG 图标基类：子类只给出路径
/// </summary>
public abstract class SvgIconBase : ComponentBase
{
    [Parameter] public string Width { get; set; } = "16";
    [Parameter] public string Height { get; set; } = "16";
    /// <summary>
    /// currentColor makes the stroke follow the surrounding text colour unless a colour is passed.
    /// </summary>
    [Parameter] public string Color { get; set; } = "currentColor";
    [Parameter] public string StrokeWidth { get; set; } = "2";
    [Parameter] public string? Style { get; set; }

    protected abstract string Paths { get; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as markup, so Paths becomes SVG elements rather than
        // text; aria-hidden keeps the icon out of the accessibility tree.
        builder.AddMarkupContent(0,
            $"<svg width=\"{Width}\" height=\"{Height}\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"{Color}\" stroke-width=\"{StrokeWidth}\" stroke-linecap=\"round\" stroke-linejoin=\"round\" style=\"{Style}\" aria-hidden=\"true\">{Paths}</svg>");
    }
}

public class SvgClose : SvgIconBase
{
    /// <summary>
    /// Two diagonals, from (18,6) to (6,18) and from (6,6) to (18,18), form the cross.
    /// </summary>
    protected override string Paths => "<path d=\"M18 6L6 18\" /><path d=\"M6 6l12 12\" />";
}

public class SvgPlus : SvgIconBase
{
    protected override string Paths => "<path d=\"M12 5v14\" /><path d=\"M5 12h14\" />";
}

public class SvgUpload : SvgIconBase
{
    /// <summary>
    /// A vertical stroke from y 16 up to 4, an arrowhead from (7,9) through (12,4) to (17,9), and a
    /// base line at y 20.
    /// </summary>
    protected override string Paths => "<path d=\"M12 16V4\" /><path d=\"M7 9l5-5 5 5\" /><path d=\"M4 20h16\" />";
}

public class SvgMore : SvgIconBase
{
    /// <summary>
    /// Three dots of radius 1 along y 12 at x 5, 12 and 19.
    /// </summary>
    protected override string Paths => "<circle cx=\"5\" cy=\"12\" r=\"1\" /><circle cx=\"12\" cy=\"12\" r=\"1\" /><circle cx=\"19\" cy=\"12\" r=\"1\" />";
}
