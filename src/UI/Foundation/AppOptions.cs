/*
 * Holds the options bound from the App section, empty helper services, and the layout state.
 * LayoutStateService keeps the title and zen-mode flag and notifies subscribers when zen mode
 * changes.
 */
namespace Oblalix.Web.Foundation;

public class AppOptions
{
    /// <summary>
    /// 网关地址，文件路径在其后拼接
    /// </summary>
    public string GatewayUrl { get; set; } = string.Empty;

    /// <summary>
    /// 文件上传地址
    /// </summary>
    public string? UploadUrl { get; set; }
}

public interface IAppHelper
{
}

public class AppHelper : IAppHelper
{
}

public class FakeHelper
{
}

/// <summary>
/// 布局状态：应用标题与禅模式
/// </summary>
public class LayoutStateService
{
    private bool _isZenMode;

    public string AppTitle { get; set; } = string.Empty;

    /// <summary>
    /// Handlers run synchronously inside the IsZenMode setter, on the caller's thread.
    /// </summary>
    public event Action? OnChange;

    public bool IsZenMode
    {
        get => _isZenMode;
        set
        {
            // Setting the current value returns early, so OnChange fires only on a real change.
            if (_isZenMode == value)
            {
                return;
            }

            _isZenMode = value;
            OnChange?.Invoke();
        }
    }
}
