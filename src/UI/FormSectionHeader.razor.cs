/*
 * Form section header in which Title is required and MarginTop defaults to 12px.
 */
using Microsoft.AspNetCore.Components;

namespace Oblalix.Web.UI;

/// <summary>
/// 表单分组标题：两侧装饰线 + 中央蓝色标题。
/// </summary>
public partial class FormSectionHeader : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string MarginTop { get; set; } = "12px";
}
