/*
 * Builds a breadcrumb trail on each parameter update and renders it with the AntDesign Breadcrumb.
 * OnParametersSet assembles the list in a fixed order: home first, then the caller's items, then
 * the current page title. It stores the result in DisplayItems. BuildRenderTree only reads that
 * list and links every item except the last.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Oblalix.Web.UI;

public class BreadcrumbComponent : ComponentBase
{
    public const string HomeText = "首页";
    public const string HomeIcon = "home";
    public const string DefaultHomeUrl = "/";

    [Inject] private NavigationManager NavManager { get; set; } = null!;

    [Parameter]
    public List<BreadcrumbModel>? BreadcrumbItems { get; set; }

    /// <summary>
    /// 首页地址，留空时按当前地址自动推断。
    /// </summary>
    [Parameter]
    public string? HomeUrl { get; set; }

    /// <summary>
    /// A blank HomeUrl falls back to BreadcrumbHome.Resolve applied to the current browser URI,
    /// evaluated again on each parameter update.
    /// </summary>
    private string EffectiveHomeUrl =>
        string.IsNullOrWhiteSpace(HomeUrl) ? BreadcrumbHome.Resolve(NavManager.Uri) : HomeUrl!;

    [Parameter]
    public string? CurrentPageTitle { get; set; } // 当前页面标题

    private List<BreadcrumbModel>? DisplayItems { get; set; }

    /// <summary>
    /// 设置显示的面包屑项，首页与当前页面会自动添加
    /// </summary>
    protected override void OnParametersSet()
    {
        // A new list is built each time, so the caller's BreadcrumbItems list is never modified.
        var items = new List<BreadcrumbModel>
        {
            new(HomeText, EffectiveHomeUrl, HomeIcon) // 首页
        };

        if (BreadcrumbItems is { Count: > 0 }) items.AddRange(BreadcrumbItems);

        // 当前页：有标题就追加为末尾一级（不带链接）
        if (!string.IsNullOrWhiteSpace(CurrentPageTitle))
        {
            // 末级已与当前页同名且不可点（无 url、无图标）时跳过，避免出现重复的
            // 「当前页」项（如 首页 > 报表汇总 > 报表汇总）。
            // 用 Ordinal 比较。
            var last = items.Count > 1 ? items[^1] : null;
            // Because items.Count must exceed 1, only a caller item can match, never the home
            // entry. A matching item with a link or an icon is kept and the title is still
            // appended. For example, Home then 'Sales' with no url, with title ' Sales ', trims to
            // equal text, so nothing is added.
            var duplicatesCurrent = last is not null && last.Url is null && last.Icon is null
                                    && string.Equals(last.Text?.Trim(), CurrentPageTitle!.Trim(), StringComparison.Ordinal);
            if (!duplicatesCurrent)
                items.Add(new BreadcrumbModel(CurrentPageTitle!)); // 当前页无Url
        }

        DisplayItems = items;
    }

    /// <summary>
    /// 渲染面包屑，末级不带链接
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Breadcrumb>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(itemsBuilder =>
        {
            if (DisplayItems is not { Count: > 0 }) return;

            var lastIndex = DisplayItems.Count - 1;
            for (var i = 0; i < DisplayItems.Count; i++)
            {
                var item = DisplayItems[i];
                var isLast = i == lastIndex;

                itemsBuilder.OpenComponent<BreadcrumbItem>(2);
                // The last item never gets a link, so when only the home item exists it renders as
                // plain text.
                itemsBuilder.AddComponentParameter(3, "Href", isLast ? null : item.Url);
                itemsBuilder.AddAttribute(4, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    if (item.Icon is not null)
                    {
                        contentBuilder.OpenComponent<Icon>(5);
                        contentBuilder.AddComponentParameter(6, "Type", item.Icon);
                        contentBuilder.AddComponentParameter(7, "Theme", IconThemeType.Outline);
                        contentBuilder.CloseComponent();
                    }

                    contentBuilder.AddContent(8, item.Text);
                }));
                // Items are keyed by their model, so re-renders match them by key rather than by
                // position; keys within one list must differ.
                itemsBuilder.SetKey(item);
                itemsBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
