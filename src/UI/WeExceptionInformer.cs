/*
 * Shows an exception to the user as an AntDesign error message. IUserFriendlyException text is
 * shown as is; any other exception gets one fixed generic message.
 */
using System.Threading.Tasks;
using AntDesign;
using Oblalix.AspNetCore.Components;
using Volo.Abp;

namespace Oblalix.Web.UI;

public class WeExceptionInformer : IWeExceptionInformer
{
    protected MessageService MessageService { get; }

    public WeExceptionInformer(
        MessageService messageService)
    {
        MessageService = messageService;
    }

    public virtual async Task InformAsync(System.Exception exception)
    {
        var message = exception is IUserFriendlyException ? exception.Message : "操作失败，请稍后重试";
        await MessageService.ErrorAsync(message);
    }
}
