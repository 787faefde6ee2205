/*
 * Blazor form base classes that take an ExpandInputOption parameter named Options and expose its
 * MasterData through IMasterDataProvider. The two-argument variant builds Options from ExtraModels
 * when Options is absent, so the base class's non-null check still passes.
 */
using Microsoft.AspNetCore.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Oblalix.Web.UI;

public class CreateUpdateComponentBase<TCreateInput, TExtraInput>
    : CreateUpdateComponentBase<TCreateInput>
    where TCreateInput : class
{
    [Parameter]
    public virtual ExpandInputOption<TCreateInput, TExtraInput> ExtraModels { get; set; }

    protected override void OnParametersSet()
    {
        // ExtraFeedbackComponent hands on only ExtraModels, so its master data becomes this form's
        // Options before the base check runs.
        if (Options is null && ExtraModels is not null)
        {
            Options = new ExpandInputOption<TCreateInput> { MasterData = ExtraModels.MasterData, IsEdit = ExtraModels.IsEdit };
        }

        base.OnParametersSet();
    }
}

public class CreateUpdateComponentBase<TCreateInput>
  : AppComponentBasic, IMasterDataProvider
  where TCreateInput : class
{
    [Parameter]
    public virtual ExpandInputOption<TCreateInput> Options { get; set; }

    /// <summary>
    /// Returns null rather than throwing when Options has not been supplied yet.
    /// </summary>
    object IMasterDataProvider.MasterData => Options?.MasterData;

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        if (Options is null)
        {
            // The check follows base.OnParametersSet, so a derived override that fills Options
            // before calling base avoids this exception.
            throw new InvalidOperationException($"{GetType().Name} 需要传入非空的 Options 参数。");
        }
    }
}
