/*
 * Renders TComponent through DynamicComponent and passes the feedback Options under the parameter
 * name "ExtraModels", so TComponent is expected to accept a parameter with that name. The
 * dictionary is filled during initialization, before the first render builds the tree.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 额外反馈组件,用于动态渲染 TComponent 子组件
/// </summary>
/// <typeparam name="TData">反馈数据类型</typeparam>
/// <typeparam name="TComponent">要渲染的子组件类型,需继承 WeComponentBase</typeparam>
public class ExtraFeedbackComponent<TData, TComponent> : RawFeedbackComponent<TData>
        where TComponent : WeComponentBase
{
    private readonly Dictionary<string, object> parameters = [];

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DynamicComponent>(0);
        builder.AddComponentParameter(1, "Type", typeof(TComponent));
        builder.AddComponentParameter(2, "Parameters", parameters);
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Dictionary.Add throws on a duplicate key; initialization runs once per instance, so the
        // key is added once.
        parameters.Add("ExtraModels", Options);
        await base.OnInitializedAsync();
    }
}
