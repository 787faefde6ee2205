/*
 * Table checkbox column whose checked state lives in an external RowSelectionStore keyed by row Id
 * rather than in the table. BuildRenderTree emits a different shape depending on ColumnBase's
 * render-phase flags. The header checkbox state is derived from the non-disabled rows in Items,
 * while row checkboxes read and write the store for the current row. Store is dereferenced with !
 * in the header and row paths, so it must be supplied whenever those cells render.
 */
using Volo.Abp.Application.Dtos;

namespace Oblalix.Web.UI;

/// <summary>
/// 表格持久化多行选择列
/// </summary>
/// <typeparam name="TItem">行数据类型</typeparam>
/// <typeparam name="TKey">主键类型</typeparam>
public class PersistentSelectionColumn<TItem, TKey> : ColumnBase
    where TItem : class, IEntityDto<TKey>
{
    // ==========================================================
    // 参数
    // ==========================================================

    [Parameter]
    public RowSelectionStore<TItem, TKey>? Store { get; set; }

    [Parameter]
    public IEnumerable<TItem>? Items { get; set; }

    [Parameter]
    public Func<TItem, bool>? RowDisabled { get; set; }

    // ==========================================================
    // 渲染
    // ==========================================================

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted while the column is initializing or when it is hidden.
        if (IsInitialize || Hidden)
        {
            return;
        }

        // Placeholder and measure rows get zero-height empty cells so each row still has one cell
        // for this column.
        if (IsPlaceholder)
        {
            builder.AddMarkupContent(0, "<td style=\"padding: 0px; border: 0px; height: 0px;\"></td>");
            return;
        }

        if (IsMeasure)
        {
            builder.AddMarkupContent(1, "<td style=\"padding: 0px; border: 0px; height: 0px;\"><div style=\"height: 0px; overflow: hidden;\">&nbsp;</div></td>");
            return;
        }

        if (IsColGroup)
        {
            // An explicit Width is applied to the col element; for example, "48px" gives "width:
            // 48px; min-width: 48px;".
            if (Width != null)
            {
                builder.OpenElement(2, "col");
                builder.AddAttribute(3, "class", "ant-table-selection-col");
                builder.AddAttribute(4, "style", "width: " + Width + "; min-width: " + Width + ";");
                builder.CloseElement();
                return;
            }

            builder.AddMarkupContent(5, "<col class=\"ant-table-selection-col\">");
            return;
        }

        // A HeaderColSpan of 0 means the header cell is merged into a neighbour, so nothing is
        // rendered.
        if (IsHeader && HeaderColSpan != 0)
        {
            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "class", ClassMapper.Class + " ant-table-selection-column");
            builder.AddAttribute(8, "style", FixedStyle + " " + HeaderStyle);
            builder.AddAttribute(9, "colspan", HeaderColSpan);
            builder.OpenComponent<Checkbox>(10);
            builder.AddComponentParameter(11, "Checked", IsHeaderAllSelected);
            builder.AddComponentParameter(12, "Indeterminate", IsHeaderIndeterminate);
            builder.AddComponentParameter(13, "Disabled", IsHeaderDisabled);
            builder.AddComponentParameter(14, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnHeaderCheckedChange));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Likewise, a row cell with a rowspan or colspan of 0 is omitted.
        if (!IsHeader && RowSpan != 0 && ColSpan != 0)
        {
            builder.OpenElement(15, "td");
            builder.AddAttribute(16, "class", ClassMapper.Class + " ant-table-selection-column");
            builder.AddAttribute(17, "style", FixedStyle + " " + Style);
            builder.AddAttribute(18, "rowspan", RowSpan);
            builder.AddAttribute(19, "colspan", ColSpan);
            builder.OpenComponent<Checkbox>(20);
            builder.AddComponentParameter(21, "Checked", IsItemSelected);
            // Disabled when the row data is not a TItem or when RowDisabled returns true for it.
            builder.AddComponentParameter(22, "Disabled", CurrentItem is null || IsRowDisabled(CurrentItem));
            builder.AddComponentParameter(23, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnItemCheckedChange));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    // ==========================================================
    // 计算属性
    // ==========================================================

    /// <summary>
    /// 当前行数据
    /// </summary>
    private TItem? CurrentItem => RowData is RowData<TItem> data ? data.Data : null;

    /// <summary>
    /// 可选择的数据
    /// </summary>
    private IEnumerable<TItem> SelectableItems =>
        Items is null ? [] : Items.Where(x => !IsRowDisabled(x));

    /// <summary>
    /// 行禁用
    /// </summary>
    private bool IsRowDisabled(TItem? item) =>
        item is not null && RowDisabled is not null && RowDisabled(item);

    /// <summary>
    /// 是否全选
    /// </summary>
    private bool IsHeaderAllSelected
    {
        get
        {
            var data = SelectableItems.ToList();

            // An empty selectable list gives false, so a page of only disabled rows never shows as
            // all selected. With selectable Ids 1, 2 and 3 and a store holding 1 and 2, the result
            // is false.
            return data.Count > 0 && data.All(x => Store!.Contains(x.Id));
        }
    }

    /// <summary>
    /// 是否需要半选
    /// </summary>
    private bool IsHeaderIndeterminate
    {
        get
        {
            var data = SelectableItems
                .ToList();

            // Continuing that example, Any is true and all-selected is false, so the header shows
            // half-checked; once 3 is added, all-selected wins and this becomes false.
            return data.Any(x => Store!.Contains(x.Id)) && !IsHeaderAllSelected;
        }
    }

    /// <summary>
    /// 头部禁用
    /// </summary>
    private bool IsHeaderDisabled => !SelectableItems.Any();

    /// <summary>
    /// 行是否选中
    /// </summary>
    private bool IsItemSelected =>
        CurrentItem is not null && Store!.Contains(CurrentItem.Id);

    /// <summary>
    /// 头部选择改变
    /// </summary>
    private void OnHeaderCheckedChange(bool selected)
    {
        // Without Items there is nothing to add or remove; the header is also disabled then
        // because no rows are selectable.
        if (Items is null)
        {
            return;
        }

        if (selected)
        {
            // Select-all adds only rows that RowDisabled does not exclude.
            Store!.AddRange(SelectableItems);
        }
        else
        {
            // Clearing removes every row in Items, including disabled ones; stored rows that are
            // not in Items stay selected.
            Store!.RemoveRange(Items);
        }
    }

    /// <summary>
    /// 行选择改变
    /// </summary>
    private void OnItemCheckedChange(bool selected)
    {
        var item = CurrentItem;

        // Cells whose row data is not a TItem have nothing to store.
        if (item is null)
        {
            return;
        }

        if (selected)
        {
            Store!.Add(item);
        }
        else
        {
            Store!.Remove(item);
        }
    }
}
