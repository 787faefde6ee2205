/*
 * Text button that flips LayoutStateService.IsZenMode on click, showing a restore icon while zen
 * mode is on and a maximize icon otherwise. StateHasChanged is subscribed to the service's
 * OnChange in OnInitialized and removed in Dispose, so the icon also follows changes made
 * elsewhere.
 */
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.Foundation;
using OneOf;

namespace Oblalix.Web.UI;

/// <summary>
/// 禅模式切换按钮
/// </summary>
public class ZenModeButton : WeComponentBase, IDisposable
{
    [Inject] private LayoutStateService LayoutState { get; set; } = null!;

    public ZenModeButton()
    {
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "Appearance", "text");
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleZenMode));
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(buttonContent =>
        {
            if (LayoutState.IsZenMode)
            {
                buttonContent.AddMarkupContent(4, "<span class=\"zen-restore-icon\"></span>");
            }
            else
            {
                buttonContent.AddMarkupContent(5, "<span class=\"zen-maximize-icon\"></span>");
            }
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        // The matching removal in Dispose keeps the service from holding and re-rendering this
        // instance after it leaves the page.
        LayoutState.OnChange += StateHasChanged;
    }

    private void ToggleZenMode()
    {
        // The click callback re-renders this button after the flip; other OnChange subscribers
        // depend on the service raising that event.
        LayoutState.IsZenMode = !LayoutState.IsZenMode;
    }

    public void Dispose()
    {
        LayoutState.OnChange -= StateHasChanged;
    }
}
