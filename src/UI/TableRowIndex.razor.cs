/*
 * Shows a table row's index plus Offset, reading the row from the cascading value named RowData.
 */
using AntDesign.TableModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Oblalix.Web.UI;

/// <summary>
/// 表格序号组件
/// 用于在表格中显示行的序号
/// </summary>
public class TableRowIndex : ComponentBase
{
    /// <summary>
    /// 偏移量，用于调整显示的序号
    /// </summary>
    [Parameter]
    public int Offset { get; set; }

    /// <summary>
    /// 当前行数据，通过级联参数传入
    /// </summary>
    [CascadingParameter(Name = "RowData")] public RowData? currentRowData { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // With RowIndex 4 and Offset 10 the span shows 14; with no cascading row it is empty.
        builder.AddContent(1, currentRowData is null ? "" : (currentRowData.RowIndex + Offset).ToString());
        builder.CloseElement();
    }
}
