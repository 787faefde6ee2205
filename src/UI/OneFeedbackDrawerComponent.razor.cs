/*
 * Drawer counterpart of the modal wrapper. It cascades FeedbackRef under the name "DrawerRef"
 * around a DynamicComponent of TComponent, which receives Options as its "Options" parameter. It
 * derives from FeedbackComponent<TData, TData> and captures no reference to the content.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 单实例反馈抽屉组件
/// 将一次性反馈的抽屉形态渲染为独立组件,并通过级联值提供 DrawerRef
/// </summary>
/// <typeparam name="TData">反馈数据类型</typeparam>
/// <typeparam name="TComponent">承载内容的反馈组件类型</typeparam>
public class OneFeedbackDrawerComponent<TData, TComponent> : FeedbackComponent<TData, TData>
        where TComponent : WeComponentBase
{
    private readonly Dictionary<string, object> parameters = [];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<DrawerRef>>(0);
        // When FeedbackRef is not a DrawerRef, the cast gives null and that null is what cascades.
        builder.AddComponentParameter(1, "Value", FeedbackRef as DrawerRef);
        builder.AddComponentParameter(2, "Name", "DrawerRef");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(cascadedContent =>
        {
            cascadedContent.OpenComponent<DynamicComponent>(4);
            cascadedContent.AddComponentParameter(5, "Type", typeof(TComponent));
            cascadedContent.AddComponentParameter(6, "Parameters", parameters);
            cascadedContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // The parameter must be in the dictionary before the first render; Add would throw if the
        // key were already present.
        parameters.Add("Options", Options);
        await base.OnInitializedAsync();
    }
}
