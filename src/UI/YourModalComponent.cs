/*
 * Base classes for modal and drawer content whose OK button validates master data before running
 * the caller's OK callback. RawFeedbackComponent overrides OnFeedbackOkAsync. It refuses re-entry
 * while a submit is running and validates the data. It then shows or closes the validation
 * notification and calls OkCancelRefWithResult.OnOk and the base OK handling. Any exception is
 * shown as an error message and keeps the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AntDesign;
using Microsoft.AspNetCore.Components;
using Oblalix.AspNetCore.Components;

namespace Oblalix.Web.UI;

public class YourModalComponent<TData, TComponent> : RawFeedbackComponent<TData>
   where TComponent : WeComponentBase
{

}

public class RawFeedbackComponent<TData> : FeedbackComponent<TData, TData>
{

    [Inject]
    protected MessageService? MessageService { get; set; }

    [Inject]
    protected NotificationService? NotificationService { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Set for the whole OK handling and reset in finally, so a failed submit can be retried.
    /// </summary>
    private bool _isSubmitting;

    public override async Task OnFeedbackOkAsync(ModalClosingEventArgs args)
    {
        // 防止并发提交（async 方法由同一 Blazor 同步上下文顺序执行，
        // 不存在真正并发，但可防止用户快速双击绕过同步等待链导致的重复提交）
        if (_isSubmitting)
        {
            args.Cancel = true;
            return;
        }
        _isSubmitting = true;
        try
        {
            // Failed validation keeps the dialog open. The notification is started without
            // awaiting it.
            if (!TryValidateMasterData(out var validationErrors))
            {
                args.Cancel = true;
                _ = MasterDataValidationHelper.ShowErrorsAsync(MessageService, NotificationService, validationErrors);
                return;
            }

            // Closes the notification from an earlier failed attempt, without waiting.
            _ = MasterDataValidationHelper.CloseErrorsAsync(NotificationService);

            // The caller's callback runs before the base handler, so if it throws, the dialog is
            // not closed.
            await OkCancelRefWithResult.OnOk!(Options);
            await base.OnFeedbackOkAsync(args);
        }
        catch (Volo.Abp.Validation.AbpValidationException ex)
        {
            await DisplayErrorMessageAsync(string.Join("；", ex.ValidationErrors.Select(t => t.ErrorMessage)));
            args.Cancel = true;
        }
        catch (Volo.Abp.BusinessException bex)
        {
            await DisplayErrorMessageAsync(bex.Message);
            args.Cancel = true;
        }
        catch (Exception ex)
        {
            // The inner exception's message is appended directly, with no separator.
            var msg = ex.Message;
            if (ex.InnerException != null)
            {
                msg += ex.InnerException.Message;
            }
            await DisplayErrorMessageAsync(msg);
            args.Cancel = true;
        }
        finally
        {
            _isSubmitting = false;
        }
    }

    /// <summary>
    /// Shows a success message, and does nothing if MessageService is not injected.
    /// </summary>
    protected async Task DisplayMessageAsync(string info)
    {
        if (MessageService != null)
        {
            await MessageService.SuccessAsync(info);
        }
    }

    /// <summary>
    /// Subclasses return the content component instance here. The default null makes validation use
    /// Options instead.
    /// </summary>
    protected virtual object? ResolveContentInstance()
    {
        return default;
    }
    protected virtual bool TryValidateMasterData(out List<string> errorMessages)
    {
        // The content instance's master data is preferred over the Options' master data. If
        // neither implements IMasterDataProvider, the data is null and passes as valid.
        var masterData = (ResolveContentInstance() as IMasterDataProvider)?.MasterData
            ?? (Options as IMasterDataProvider)?.MasterData;
        return MasterDataValidationHelper.TryValidate(masterData, out errorMessages);
    }

    protected async Task DisplayErrorMessageAsync(string error)
    {
        if (MessageService != null)
        {
            await MessageService.ErrorAsync(error);
        }
    }

}
