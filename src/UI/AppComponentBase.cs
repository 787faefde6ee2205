/*
 * Gives page components a base class that injects the application service of type TService as
 * AppService.
 */
using AntDesign;
using AntDesign.TableModels;
using Volo.Abp.Application.Services;
using Microsoft.AspNetCore.Components;

namespace Oblalix.Web.UI;

public class AppComponentBase<TService> : AppComponentBasic
    where TService : IApplicationService
{
    [Inject]
    protected TService AppService { get; set; } = default!;
}
