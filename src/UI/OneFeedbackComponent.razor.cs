/*
 * Wraps TComponent, created through DynamicComponent, in a cascading value named "ModalRef" that
 * carries this feedback's FeedbackRef, so nested content can reach its modal. Options is passed as
 * TComponent's "Options" parameter. A reference capture keeps the DynamicComponent, so
 * ResolveContentInstance can hand the actual TComponent instance to the base class.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 单实例反馈模态框组件
/// 将一次性反馈渲染为独立组件,并通过级联值提供 ModalRef
/// </summary>
/// <typeparam name="TData">反馈数据类型</typeparam>
/// <typeparam name="TComponent">承载内容的反馈组件类型</typeparam>
public class OneFeedbackComponent<TData, TComponent> : RawFeedbackComponent<TData>
        where TComponent : WeComponentBase
{
    private readonly Dictionary<string, object> parameters = [];

    private DynamicComponent? ContentComponent;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ModalRef>>(0);
        // The as cast yields null when FeedbackRef is not a ModalRef, and descendants then receive
        // a null cascaded value.
        builder.AddComponentParameter(1, "Value", FeedbackRef as ModalRef);
        builder.AddComponentParameter(2, "Name", "ModalRef");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(cascadedContent =>
        {
            cascadedContent.OpenComponent<DynamicComponent>(4);
            cascadedContent.AddComponentParameter(5, "Type", typeof(TComponent));
            cascadedContent.AddComponentParameter(6, "Parameters", parameters);
            // ContentComponent stays null until the first render has run, so
            // ResolveContentInstance returns null before that.
            cascadedContent.AddComponentReferenceCapture(7, component => ContentComponent = (DynamicComponent)component);
            cascadedContent.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override object? ResolveContentInstance() => ContentComponent?.Instance;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        parameters.Add("Options", Options);
        await base.OnInitializedAsync();
    }
}
