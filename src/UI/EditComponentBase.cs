/*
 * Abstract base for pages that edit a single entity, starting with EditingEntityId at Guid.Empty.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Oblalix.Web.UI;

public abstract class EditComponentBase<TService, TDto> : PageComponentBase<TService, TDto> where TService : IApplicationService where TDto : class
{
    protected Guid EditingEntityId = Guid.Empty;

    protected override async Task OnInitializedAsync()
    {
        // With SubTitle "Edit" and AppTitle "Admin", the title becomes "Edit-Admin". It is set
        // before the base initialization runs.
        PageTitle = string.Format("{0}-{1}", SubTitle, LayoutState.AppTitle);
        await base.OnInitializedAsync();
    }
}
