/*
 * Paged list base that adds single and bulk deletion, each with an optional confirmation dialog,
 * on top of the paging base. A successful delete reloads the page data and shows a success
 * message. A 401 on single delete redirects to login, and other failures become an error
 * notification whose text comes from GetRemoteMessage. Excel export and import hooks are left for
 * derived classes.
 */
using AntDesign;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.Foundation;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Http.Client;

namespace Oblalix.Web.UI;

public abstract class GrudComponentBase<TAppService, TGetListOutputDto, TKey> : PagedComponentBase<TAppService, TGetListOutputDto, TKey>
  where TAppService : IOneAppService<TKey>
  where TGetListOutputDto : class, IEntityDto<TKey>, new()
{
    /// <summary>
    /// Holding Shift while clicking deletes immediately. Otherwise the delete runs only when the
    /// user confirms the dialog.
    /// </summary>
    protected virtual async Task DeleteItemAsync(MouseEventArgs e, TKey id, string deleteName = "")
    {
        if (e.ShiftKey)
        {
            await DeleteWithFeedbackAsync(id, deleteName);
        }
        else
        {
            await ModalService.ConfirmAsync(new ConfirmOptions
            {
                TitleTemplate = ModalTitleFragment(L["Tips:DeleteConfirm"]),
                Content = deleteName ?? "",
                OnOk = async (_) =>
                {
                    await DeleteWithFeedbackAsync(id, deleteName);
                },
                OkType = ButtonType.Primary
            });
        }
    }

    /// <summary>
    /// Wraps the delete in the loading indicator, and the finally block clears it even on the
    /// redirect and failure returns.
    /// </summary>
    private async Task DeleteWithFeedbackAsync(TKey id, string deleteName)
    {
        try
        {
            IsLoading = true;
            LoadingMessage = "正在处理...";
            await DeleteItemAsync(id);
        }
        catch (AbpRemoteCallException ex) when (ex.HttpStatusCode == 401)
        {
            // On a 401 the current URI is escaped into returnUrl, and a forced full load sends the
            // user to the login page.
            Logger.LogWarning("删除时检测到 401 Unauthorized，正在重定向到登录页面。当前 URL: {CurrentUrl}", NavManager.Uri);
            var returnUrl = Uri.EscapeDataString(NavManager.Uri);
            await NavigateTo($"account/login?returnUrl={returnUrl}", forceLoad: true);
            return;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "删除失败：{DeleteName}({Id})", deleteName, id);
            await NotificationAsync("删除失败", GetRemoteMessage(ex), NotificationType.Error, NotificationPlacement.BottomRight);
            return;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Picks the first non-blank text from the exception's remote error message, the inner remote
    /// exception's error message, and ex.Message. If all of them are blank, it falls back to a
    /// fixed text.
    /// </summary>
    protected static string GetRemoteMessage(Exception ex)
    {
        if (ex is AbpRemoteCallException remoteEx)
        {
            if (!string.IsNullOrWhiteSpace(remoteEx.Error?.Message))
            {
                return remoteEx.Error.Message;
            }
        }
        if (ex.InnerException is AbpRemoteCallException innerRemoteEx)
        {
            if (!string.IsNullOrWhiteSpace(innerRemoteEx.Error?.Message))
            {
                return innerRemoteEx.Error.Message;
            }
        }
        if (!string.IsNullOrWhiteSpace(ex.Message))
        {
            return ex.Message;
        }
        return "操作失败";
    }

    /// <summary>
    /// The list is reloaded and the success message is shown only after DeleteAsync returns. If
    /// DeleteAsync throws, neither step runs.
    /// </summary>
    private async Task DeleteItemAsync(TKey id)
    {
        await AppService.DeleteAsync(id);
        await LoadDataAsync(true);
        await SuccessMessageAsync(L["Tips:DeleteSucceeded"]);
    }

    /// <summary>
    /// Uses the same Shift shortcut as single delete, but with a default-styled confirm button and
    /// no content text.
    /// </summary>
    protected virtual async Task DeleteSelectedItemsAsync(MouseEventArgs e)
    {
        if (e.ShiftKey)
        {
            await DeleteSelectedItemsAsync();
        }
        else
        {
            await ModalService.ConfirmAsync(new ConfirmOptions
            {
                TitleTemplate = ModalTitleFragment("确定删除选定项?"),
                Content = "",
                OnOk = async (_) =>
                {
                    await DeleteSelectedItemsAsync();
                },
                OkType = ButtonType.Default
            });
        }
    }

    protected async override Task DeleteSelectedItemsAsync()
    {
        await TryCatchAsync(async () =>
        {
            // Duplicate ids in the selected rows are dropped before the request is sent.
            var ids = SelectedRows.Select(x => x.Id);
            ids = [.. ids.Distinct()];   // 删除重复项
            var deletedNumber = await AppService.DeleteManyAsync(ids);
            // The selection is reset only when at least one record was deleted. When nothing was
            // deleted, the selection is kept.
            if (deletedNumber > 0)
            {
                await LoadDataAsync(true);
                SelectionStore.Reset();
                await SuccessMessageAsync(string.Format(L["Tips:DeleteManySucceeded"], deletedNumber));
            }
            else
            {
                await SuccessMessageAsync("没有删除任何记录");
            }
        }, false, true);
    }

    /// <summary>
    /// Each of these three hooks throws NotImplementedException until a derived class overrides it.
    /// </summary>
    protected virtual async Task ExportToExcelAsync(string? friendlyName = null) { throw new NotImplementedException("请在子类中实现 ExportToExcelAsync 方法"); }
    protected virtual async Task DownloadExcelTemplateAsync() { throw new NotImplementedException("请在子类中实现 DownloadExcelTemplateAsync 方法"); }
    protected virtual async Task ImportFromExcelAsync(UploadInfo fileinfo) { throw new NotImplementedException("请在子类中实现 ImportFromExcelAsync 方法"); }
}
