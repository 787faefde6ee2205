/*
 * Holds reusable render fragments for menu items, each wrapped in an AntDesign Template: an
 * outlined icon, a title followed by a down arrow, and an icon followed by a title in a span. The
 * fragments are public fields, so any holder of an instance can invoke them with a string or a
 * MenuDefinition.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;

namespace Oblalix.Web.UI;

public class CommonComponent : ComponentBase
{
    public string ToLower(string str)
    {
        // Lowercases using the current culture's rules; a null str throws.
        return str.ToLower();
    }

    /// <summary>
    /// icon的渲染片段
    /// </summary>
    public RenderFragment<string> iconTemplate = menuIcon => builder =>
    {
        builder.OpenComponent<Template>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(2);
            content.AddComponentParameter(3, "Type", menuIcon);
            content.AddComponentParameter(4, "Theme", IconThemeType.Outline);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// title的渲染片段
    /// </summary>
    public RenderFragment<string> titleTemplate = menuTitle => builder =>
    {
        builder.OpenComponent<Template>(5);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(7, menuTitle);
            // The down arrow sits after the text with an 8px left margin.
            content.OpenComponent<Icon>(8);
            content.AddComponentParameter(9, "Type", "down");
            content.AddComponentParameter(10, "Theme", IconThemeType.Outline);
            content.AddComponentParameter(11, "Style", "margin-left:8px;");
            content.CloseComponent();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// 菜单定义（标题 + 图标），用于 titleTemplate2022
    /// </summary>
    public struct MenuDefinition
    {
        public string menuTitle;    // 菜单标题
        public string menuIcon;     // 菜单图标
    }

    /// <summary>
    /// Renders the icon, then literal whitespace, then the title in a span. A default
    /// MenuDefinition has null fields, so both the icon type and the title come through as null.
    /// </summary>
    public RenderFragment<MenuDefinition> titleTemplate2022 = menuDefinition => builder =>
    {
        builder.OpenComponent<Template>(12);
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Icon>(14);
            content.AddComponentParameter(15, "Type", menuDefinition.menuIcon);
            content.AddComponentParameter(16, "Theme", IconThemeType.Outline);
            content.CloseComponent();
            content.AddMarkupContent(17, "\r\n        ");
            content.OpenElement(18, "span");
            content.AddContent(19, menuDefinition.menuTitle);
            content.CloseElement();
        }));
        builder.CloseComponent();
        // A newline is emitted after the Template, outside it.
        builder.AddMarkupContent(20, "\r\n");
    };
}
