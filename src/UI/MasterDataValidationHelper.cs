/*
 * Checks an object against its DataAnnotations attributes and turns each failure into a readable
 * message. The messages are shown as one persistent notification, or as a single joined message
 * when no notification service is available. The key of the open notification is kept in a static
 * field shared by all callers. Each new notification first closes the previous one, and
 * CloseErrorsAsync dismisses the last one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AntDesign;

namespace Oblalix.Web.UI;

/// <summary>
/// 主数据有效性校验的公共能力：① 校验对象是否符合 DataAnnotations；② 将错误汇总后以通知展示。
/// </summary>
public static class MasterDataValidationHelper
{
    /// <summary>
    /// Only this many messages are listed; the rest become a count line. With 11 errors, 8 items
    /// are shown plus "…另有 3 项".
    /// </summary>
    public const int MaxDisplayCount = 8;
    public const string NotificationKey = "Oblalix.MasterDataValidation";

    /// <summary>
    /// Key of the notification currently shown, or null once it has been closed.
    /// </summary>
    private static string? _lastNotificationKey;

    public static bool TryValidate(object? masterData, out List<string> errorMessages)
    {
        errorMessages = [];
        // Null data counts as valid and leaves the list empty.
        if (masterData == null)
        {
            return true;
        }

        var validationResults = new List<ValidationResult>();
        var context = new ValidationContext(masterData);
        // validateAllProperties makes every attribute run, such as Range or StringLength, not only
        // Required.
        if (Validator.TryValidateObject(masterData, context, validationResults, validateAllProperties: true))
        {
            return true;
        }

        // Distinct removes identical texts, for example two results on the same property that
        // build the same message.
        errorMessages = validationResults
            .Select(result => BuildValidationMessage(masterData, result))
            .Distinct()
            .ToList();
        return false;
    }

    public static async Task ShowErrorsAsync(
        MessageService? messageService,
        NotificationService? notificationService,
        IReadOnlyList<string> errorMessages)
    {
        if (errorMessages.Count == 0)
        {
            return;
        }

        if (notificationService == null)
        {
            if (messageService != null)
            {
                // Without a notification service, all messages are joined into one info message
                // and none are truncated.
                await messageService.InfoAsync(string.Join("；", errorMessages));
            }

            return;
        }

        var items = errorMessages
            .Take(MaxDisplayCount)
            .Select(message => $"<li style=\"margin: 2px 0;\">{HtmlEscape(message)}</li>")
            .ToList();
        if (errorMessages.Count > MaxDisplayCount)
        {
            items.Add($"<li style=\"margin: 2px 0; color: #8c8c8c;\">…另有 {errorMessages.Count - MaxDisplayCount} 项</li>");
        }

        // Any previous notification is closed first. A failing close is ignored so the new one
        // still opens.
        if (_lastNotificationKey != null)
        {
            try
            {
                await notificationService.Close(_lastNotificationKey);
            }
            catch
            {
                // ignore
            }
        }

        // A fresh GUID suffix gives each notification its own key.
        var key = $"{NotificationKey}:{Guid.NewGuid():N}";
        _lastNotificationKey = key;

        await notificationService.Open(new NotificationConfig
        {
            Key = key,
            Message = $"有 {errorMessages.Count} 项待完善",
            Description = string.Concat("<ul style=\"margin: 4px 0 0 18px; padding: 0;\">", string.Concat(items), "</ul>"),
            NotificationType = NotificationType.Info,
            Placement = NotificationPlacement.TopRight,
            Duration = 0, // 不自动关闭，保存成功即关闭
        });
    }

    public static async Task CloseErrorsAsync(NotificationService? notificationService)
    {
        if (notificationService == null || _lastNotificationKey == null)
        {
            return;
        }

        var key = _lastNotificationKey;
        // The key is cleared before closing, so a failing close leaves no stale key behind.
        _lastNotificationKey = null;
        try
        {
            await notificationService.Close(key);
        }
        catch
        {
            // ignore
        }
    }

    private static string BuildValidationMessage(object masterData, ValidationResult result)
    {
        // Only the first member name is used. Display.Name takes precedence, then DisplayName,
        // then the raw property name.
        var member = result.MemberNames.FirstOrDefault();
        var property = member != null ? masterData.GetType().GetProperty(member) : null;
        var displayName = property?.GetCustomAttribute<DisplayAttribute>()?.Name
            ?? property?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName
            ?? member;

        // With no member to name, the attribute's own message is used, or a generic text if that
        // is blank.
        if (string.IsNullOrWhiteSpace(displayName))
        {
            return string.IsNullOrWhiteSpace(result.ErrorMessage) ? "数据校验未通过" : result.ErrorMessage!;
        }

        var value = property?.GetValue(masterData);
        // For a null, empty or whitespace value on a [Required] property, a uniform "不能为空" text
        // replaces the attribute's own message.
        if (value is null or string { Length: 0 } || (value is string s && string.IsNullOrWhiteSpace(s)))
        {
            if (property?.GetCustomAttribute<RequiredAttribute>() != null)
            {
                return $"{displayName} 不能为空";
            }
        }

        if (!string.IsNullOrWhiteSpace(result.ErrorMessage))
        {
            return $"{displayName}：{result.ErrorMessage}";
        }

        return $"{displayName} 校验未通过";
    }

    private static string HtmlEscape(string text)
        => text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
}
