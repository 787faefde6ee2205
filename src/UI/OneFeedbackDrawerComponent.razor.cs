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
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingValue<DrawerRef>>(0);
        // If FeedbackRef is not a DrawerRef, the cascaded value is null.
        __builder.AddComponentParameter(1, "Value", FeedbackRef as DrawerRef);
        // Consumers must use [CascadingParameter(Name = "DrawerRef")] to receive the value.
        __builder.AddComponentParameter(2, "Name", "DrawerRef");
        __builder.AddComponentParameter(3, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenComponent<DynamicComponent>(4);
            __builder2.AddComponentParameter(5, "Type", typeof(TComponent));
            __builder2.AddComponentParameter(6, "Parameters", parameters);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Added once before the first render. TComponent must declare an Options parameter, or
        // DynamicComponent throws.
        parameters.Add("Options", Options);
        await base.OnInitializedAsync();
    }
}
