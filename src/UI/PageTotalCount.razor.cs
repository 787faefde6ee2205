/*
 * Renders a table footer line with the total record count, a page-size Select built from
 * PageSizeItems with PageSize preselected, and a span echoing PageSizeStr. The id attribute gets a
 * fresh "P_"-prefixed GUID once per instance.
 */
namespace Oblalix.Web.UI;

public class PageTotalCount : ComponentBase
{
    [Parameter]
    public long Total { get; set; }

    [Parameter]
    public int PageSize { get; set; }

    [Parameter]
    public string? PageSizeStr { get; set; }

    [Parameter]
    public int[] PageSizeItems { get; set; }

    [Parameter]
    public List<int>? PageSizeItems2 { get; set; }

    [Parameter]
    public Action<string>? OnPageSize { get; set; }

    private string? id;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "table-total");
        builder.AddAttribute(2, "id", id);
        builder.OpenElement(3, "span");
        builder.AddMarkupContent(4, "共 ");
        builder.AddContent(5, Total);
        builder.AddMarkupContent(6, " 条记录，每页显示");
        builder.CloseElement();
        builder.AddMarkupContent(7, " ");
        builder.OpenComponent<Select<int, string>>(8);
        builder.AddComponentParameter(9, "DefaultValue", PageSize);
        // Selecting a size stores its label in PageSizeStr, which is echoed in the last span of
        // the footer, and hands it on to OnPageSize. The options carry no item, so the label comes
        // from the selected value.
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int>(this, (int size) =>
        {
            // PageSizeStr is a parameter; if the parent passes it, the parent's next render
            // replaces this locally set value.
            PageSizeStr = size.ToString();
            OnPageSize?.Invoke(PageSizeStr);
        }));
        builder.AddComponentParameter(11, "Style", "width: 80px;");
        builder.AddComponentParameter(12, "SelectOptions", (RenderFragment)(selectOptions =>
        {
            // Each entry becomes one option labelled with its number; for example, 10, 20 and 50
            // give options "10", "20" and "50". Reusing the same sequence numbers on each pass is
            // allowed inside a loop.
            foreach (var size in PageSizeItems)
            {
                selectOptions.OpenComponent<SelectOption<int, string>>(13);
                selectOptions.AddComponentParameter(14, "Label", size.ToString());
                selectOptions.AddComponentParameter(15, "Value", size);
                selectOptions.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, " ");
        builder.AddMarkupContent(17, "<span>条记录</span> ");
        builder.OpenElement(18, "span");
        builder.AddContent(19, PageSizeStr);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The default GUID format has 36 characters, so the id is 38 characters long, for example
        // "P_" followed by 8-4-4-4-12 hex groups.
        id = "P_" + Guid.NewGuid().ToString();
        base.OnInitialized();
    }
}
