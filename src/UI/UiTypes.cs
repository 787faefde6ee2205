/*
 * Shared UI types: the breadcrumb item model, two interfaces, and the enums that choose picker
 * style, image upload display and import phase.
 */
namespace Oblalix.Web.UI;

/// <summary>
/// 面包屑项
/// </summary>
public class BreadcrumbModel
{
    /// <summary>
    /// Only the text is required. A crumb without Url renders as plain text rather than a link, as
    /// the breadcrumb test checks.
    /// </summary>
    public BreadcrumbModel(string? text, string? url = null, string? icon = null)
    {
        Text = text;
        Url = url;
        Icon = icon;
    }

    public string? Text { get; set; }

    public string? Url { get; set; }

    public string? Icon { get; set; }
}

/// <summary>
/// 提供弹窗表单的主数据，供保存前校验
/// </summary>
public interface IMasterDataProvider
{
    object? MasterData { get; }
}

/// <summary>
/// 抽屉、弹窗共用的输入选项
/// </summary>
public interface IFeedbackDrawerOption
{
}

public enum ImageUploadMode
{
    None,
    Card
}

/// <summary>
/// RadioGroup is value 0 and so the default; the picker tests get radios without setting Mode.
/// </summary>
public enum YesNoPickerMode
{
    RadioGroup,
    Select
}

public enum IsEnabledPickerMode
{
    RadioGroup,
    Select
}

public enum ExcelImportPhase
{
    Idle,
    Uploading,
    Processing,
    Succeeded,
    ValidationFailed,
    Failed
}
