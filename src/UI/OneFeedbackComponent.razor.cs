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
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingValue<ModalRef>>(0);
        // If FeedbackRef is not a ModalRef, the cascaded value is null.
        __builder.AddComponentParameter(1, "Value", FeedbackRef as ModalRef);
        // Consumers must use [CascadingParameter(Name = "ModalRef")] to receive the value, since
        // it is cascaded by name.
        __builder.AddComponentParameter(2, "Name", "ModalRef");
        __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<DynamicComponent>(4);
            __builder2.AddComponentParameter(5, "Type", typeof(TComponent));
            __builder2.AddComponentParameter(6, "Parameters", parameters);
            // The reference gives ResolveContentInstance the rendered TComponent. It stays null
            // until the first render completes.
            __builder2.AddComponentReferenceCapture(7, (__value) => ContentComponent = (DynamicComponent)__value);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override object? ResolveContentInstance() => ContentComponent?.Instance;

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // TComponent must declare an Options parameter, or DynamicComponent throws when it sets
        // parameters.
        parameters.Add("Options", Options);
        await base.OnInitializedAsync();
    }
}
