/*
 * Serves as the abstract base for Blazor page components, giving them shared loading state,
 * guarded data loading, translation of exceptions into user messages, front-end permission flags,
 * and helpers for modals, drawers and downloads. OnInitializedAsync reads configuration, computes
 * the permission flags once and subscribes to authentication changes. A failed permission pass is
 * retried after the first render, and every authentication change forces a recompute; DisposeAsync
 * removes the subscription. Data loads go through LoadDataIfNeededAsync, whose _loadingLock and
 * _pendingReload flags merge overlapping requests. That work, like most other work here, runs
 * inside TryCatchAsync, which toggles IsLoading and turns each failure into an error message
 * instead of letting it propagate.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using AntDesign;
using AntDesign.Internal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Oblalix.AspNetCore.Components;
using Microsoft.JSInterop;
using Polly.Timeout;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Authorization;
using Volo.Abp.Features;
using Volo.Abp.Guids;
using Volo.Abp.Http.Client;
using Volo.Abp.Settings;
using Volo.Abp.Validation;
using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

/// <summary>
/// AppComponentBasic
/// </summary>
public abstract class AppComponentBasic : WeComponentBase, IAsyncDisposable
{
    /// <summary>
    /// 指示是否显示加载屏幕的标志。
    /// </summary>
    /// <returns>如果显示加载屏幕则为true；否则为false。</returns>
    protected bool IsLoading { get; set; } = true;

    /// <summary>
    /// 记录已加载的辅助数据（如下拉选项），避免页面交互状态变化导致重复渲染时进行重复 IO。
    /// </summary>
    private readonly HashSet<string> _loadedAuxDataKeys = new(StringComparer.Ordinal);

    /// <summary>
    /// _permissionsInitialized becomes true only after SetPermissionsAsync succeeds.
    /// _permissionsInitializing blocks a second pass while one is still awaiting.
    /// _authStateSubscribed keeps the authentication handler attached at most once, so DisposeAsync
    /// knows whether to detach it.
    /// </summary>
    private bool _permissionsInitialized;
    private bool _permissionsInitializing;
    private bool _authStateSubscribed;

    [Parameter]
    public Guid? Uid { get; set; }

    [Parameter]
    public Guid? Cid { get; set; }

    [Parameter]
    public string? Uids { get; set; }

    [Parameter]
    public string? Cids { get; set; }

    /// <summary>
    /// Starts empty; SetBreadcrumbItemsAsync here only guarantees it is not null, and overrides are
    /// where items get added.
    /// </summary>
    protected List<BreadcrumbModel> BreadcrumbItems = [];

    [Inject]
    protected IAbpLazyServiceProvider LazyServiceProvider { get; set; } = null!;

    [Inject]
    protected ISettingProvider SettingProvider { get; set; } = null!;

    [Inject]
    protected IFeatureChecker FeatureChecker { get; set; } = null!;

    [Inject]
    protected IGuidGenerator GuidGenerator { get; set; } = null!;

    [Inject]
    protected ModalService ModalService { get; set; } = null!;

    [Inject]
    protected DrawerService DrawerService { get; set; } = null!;

    [Inject]
    protected MessageService MessageService { get; set; } = null!;

    [Inject]
    protected NotificationService NotificationService { get; set; } = null!;

    [Inject]
    protected NavigationManager NavManager { get; set; } = null!;

    [Inject]
    protected AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

    /// <summary>
    /// Default modal settings that subclasses can override. The width is 1220px but capped at the
    /// viewport width minus 48px, so narrow screens keep a margin. Clicking the mask does not close
    /// the dialog. The maximize and drag flags come from the constants below, so changing them
    /// means overriding this method.
    /// </summary>
    protected virtual ModalOptions BuildModalOptions()
    {
        return new ModalOptions
        {
            CancelText = L["Action:Cancel"].ToString(),
            Footer = AntDesign.ModalFooter.DefaultOkFooter,
            Maximizable = _maximizable,
            DefaultMaximized = _defaultMaximized,
            Draggable = _draggable,
            ConfirmLoading = false, // ← 关键
            MaskClosable = false,   // ← 往往要一起设
            Style = "width: 1220px; max-width: calc(100vw - 48px);",
        };
    }

    /// <summary>
    /// Wraps the input in ExpandInputOption together with the edit flag and opens a modal hosting
    /// OneFeedbackComponent around TForm. The same wrapper type serves as both the modal's option
    /// and its result type, and the caller works with the returned ModalRef.
    /// </summary>
    protected ModalRef<ExpandInputOption<T>> BuildDialog<T, TForm>(ModalOptions modalOptions, T input, bool isEdit = false)
          where T : class
          where TForm : WeComponentBase
    {
        var option = new ExpandInputOption<T>()
        {
            MasterData = input,
            IsEdit = isEdit
        };
        return ModalService.CreateModal<OneFeedbackComponent<ExpandInputOption<T>, TForm>, ExpandInputOption<T>, ExpandInputOption<T>>(modalOptions, option);
    }

    /// <summary>
    /// 构建默认的Drawer选项
    /// </summary>
    /// <returns>DrawerOptions实例</returns>
    protected virtual DrawerOptions BuildDrawerOptions()
    {
        // Default drawer: it opens on the right at width 520. Keyboard is false and MaskClosable
        // is false, so only the close button dismisses it.
        return new DrawerOptions
        {
            Closable = true,
            MaskClosable = false,
            Mask = true,
            Keyboard = false,
            Placement = DrawerPlacement.Right,
            Width = "520"
        };
    }

    /// <summary>
    /// 通用的Drawer构建方法
    /// </summary>
    /// <typeparam name="T">数据类型</typeparam>
    /// <typeparam name="TForm">表单组件类型</typeparam>
    /// <param name="drawerOptions">Drawer选项</param>
    /// <param name="input">输入数据</param>
    /// <returns>DrawerRef实例</returns>
    protected async Task<DrawerRef<ExpandInputOption<T>>> BuildDrawer<T, TForm>(
        DrawerOptions drawerOptions,
        T input)
        where T : class
        where TForm : WeComponentBase
    {
        // IsEdit is always false for drawers, unlike BuildDialog, which lets the caller choose.
        var option = new ExpandInputOption<T>()
        {
            MasterData = input,
            IsEdit = false // Drawer通常用于创建或查看详情
        };
        return await DrawerService.CreateAsync<OneFeedbackDrawerComponent<ExpandInputOption<T>, TForm>, ExpandInputOption<T>, ExpandInputOption<T>>(
            drawerOptions, option);
    }

    protected bool AutoBreadcrumbEnabled { get; set; } = false;
    /// <summary>
    /// Resolved on demand through LazyServiceProvider rather than injected like the other services.
    /// </summary>
    protected IHttpClientFactory HttpClientFactory => LazyServiceProvider.LazyGetRequiredService<IHttpClientFactory>();

    [Inject]
    protected IConfiguration WebConfiguration { get; set; } = null!;

    [Inject]
    protected IAppHelper AppHelper { get; set; } = null!;

    [Inject]
    protected IJSRuntime JSRuntime { get; set; } = null!;

    [Inject]
    protected IOptions<AppOptions> AppOptions { get; set; } = null!;

    [Inject]
    protected FakeHelper FakeHelper { get; set; } = null!;

    [Inject]
    protected LayoutStateService LayoutState { get; set; } = null!;

    /// <summary>
    /// False while the component is rendered statically (for example during prerendering), which is
    /// why the loading helpers skip work in that state.
    /// </summary>
    protected bool IsInteractive => RendererInfo.IsInteractive;

    /// <summary>
    /// IsLoading starts as true, so the UI stays blocked until the first TryCatchAsync with
    /// showloading completes, or until a subclass clears the flag itself.
    /// </summary>
    protected bool IsUiBlocked => IsLoading || !IsInteractive;

    /// <summary>
    /// Parses the query string by hand. Only the part after the first '?' is read, segments are
    /// split on '&amp;', and keys are compared case-insensitively; the first match wins. Example:
    /// url "p?a=1&amp;Name=x+y%21" with key "name" returns "x y!".
    /// </summary>
    protected static string? GetQueryParameter(string url, string key)
    {
        var idx = url.IndexOf('?');
        // Returns null when there is no query string at all, and also (at the end) when the key is
        // absent. A key present without '=' yields an empty string.
        if (idx < 0) return null;

        var query = url[(idx + 1)..];
        foreach (var segment in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = segment.IndexOf('=');
            var k = eq >= 0 ? segment[..eq] : segment;
            var v = eq >= 0 ? segment[(eq + 1)..] : string.Empty;
            if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase))
                return Uri.UnescapeDataString(v.Replace('+', ' '));
        }
        return null;
    }

    /// <summary>
    /// 加载数据标志，用于控制数据加载是否进行中。
    /// </summary>
    internal bool _loadingLock;

    /// <summary>
    /// Set when a forced load is requested while another load holds _loadingLock; the running call
    /// checks it after finishing.
    /// </summary>
    private bool _pendingReload;

    /// <summary>
    /// 搜索区域标题
    /// </summary>
    protected string? PageTitle { get; set; }

    protected string? SubTitle { get; set; }

    protected string? Description { get; set; }

    protected string? FallbackImg { get; set; }

    /// <summary>
    /// Filled by SetConfigurationValueAsync, always with a trailing '/'.
    /// </summary>
    protected string? CdnUrl { get; set; }
    protected string? RemoteFileUrl { get; set; }

    /// <summary>
    /// TryCatchAsync sets this whenever it shows the loading state.
    /// </summary>
    protected string? LoadingMessage { get; set; }

    /// <summary>
    /// Being const, these can only change through an override of BuildModalOptions.
    /// </summary>
    protected const bool _maximizable = false;
    protected const bool _defaultMaximized = false;
    protected const bool _draggable = false;

    /// <summary>
    /// 如果需要加载数据并且加载标志为false，则加载数据。
    /// </summary>
    /// <param name="loadAction">异步加载数据的操作或datagrid组件LoadData操作</param>
    /// <returns>异步任务。</returns>
    protected async Task LoadDataIfNeededAsync(Func<Task> loadAction, bool force = false,
        bool showLoading = true, bool requireInteractive = true)
    {
        // Skips loading during static rendering unless the caller passes requireInteractive false.
        if (requireInteractive && !IsInteractive)
        {
            return;
        }

        // A forced request arriving while a load is running is not lost: it is recorded and
        // replayed once the current load finishes.
        if (_loadingLock && force)
        {
            _pendingReload = true;
            return;
        }

        // A non-forced request during a running load is simply dropped.
        if (_loadingLock)
        {
            return;
        }

        _loadingLock = true;
        // Cleared before the run so that only force requests arriving during this run trigger a
        // replay.
        _pendingReload = false;
        try
        {
            // Failures are reported by TryCatchAsync, and the finally still releases the lock if
            // anything escapes, so later loads are never blocked permanently.
            await TryCatchAsync(async () => await loadAction.Invoke(), showloading: showLoading);
        }
        finally
        {
            _loadingLock = false;
        }

        // Any number of forced requests made during one run collapse into a single replay. The
        // replay uses this call's loadAction, not the forced caller's. Example: load A is running
        // and two forced calls arrive; A finishes, then A runs exactly once more.
        if (_pendingReload)
        {
            _pendingReload = false;
            await LoadDataIfNeededAsync(loadAction, force: true, showLoading: showLoading, requireInteractive: true);
        }
    }

    /// <summary>
    /// 仅执行一次的交互态辅助数据加载（用于下拉选项缓存），不切换整页加载态。
    /// </summary>
    protected async Task LoadAuxDataOnceAsync(string key, Func<Task> loadAction)
    {
        // HashSet.Add returns false for a key already recorded, so each key loads at most once per
        // component instance. The key is recorded before loading, so a failed load is not retried.
        // When the component is not interactive the key is not consumed, so a later interactive
        // call still loads it.
        if (!IsInteractive || !_loadedAuxDataKeys.Add(key))
        {
            return;
        }

        await TryCatchAsync(async () => await loadAction.Invoke(), showloading: false);
	}

    /// <summary>
    /// 初始化页面属性。
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Configuration first, then permissions, then the subscription. The subscribe step comes
        // after the first permission pass so the handler only ever recomputes.
        await SetConfigurationValueAsync();

        await EnsurePermissionsInitializedAsync();
        if (!_authStateSubscribed)
        {
            AuthenticationStateProvider.AuthenticationStateChanged += OnAuthenticationStateChanged;
            _authStateSubscribed = true;
        }
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// 为什么在 OnAfterRenderAsync(firstRender=true) 里调用 StateHasChanged？
    ///
    /// OnAfterRenderAsync(true) 时组件已经渲染完成，Razor 里如果用到了异步初始化填充的数据（权限、缓存等），
    /// 第一次渲染时数据可能还没好，只能显示加载态。
    /// StateHasChanged 能强制再渲染一次，把异步结果刷出来（比如按钮从“无权限占位”变成“真实按钮”）。
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Retries when the pass in OnInitializedAsync failed. If that pass is still in progress,
        // EnsurePermissionsInitializedAsync returns without waiting.
        if (firstRender && !_permissionsInitialized)
        {
            await EnsurePermissionsInitializedAsync();
            // Forces a second render so controls bound to the permission flags reflect the
            // computed values.
            await InvokeAsync(StateHasChanged);
        }

        await base.OnAfterRenderAsync(firstRender);
    }

    protected virtual async Task EnsurePermissionsInitializedAsync()
    {
        // An in-progress pass makes concurrent callers return at once with the flags as they
        // currently stand.
        if (_permissionsInitialized || _permissionsInitializing)
        {
            return;
        }

        _permissionsInitializing = true;

        try
        {
            await SetPermissionsAsync();
            // Set only on success; a failure leaves it false so the first render or the next
            // authentication change tries again.
            _permissionsInitialized = true;
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "SetPermissionsAsync 执行失败，将在后续渲染重试。");
        }
        finally
        {
            _permissionsInitializing = false;
        }
    }

    private void OnAuthenticationStateChanged(Task<AuthenticationState> authStateTask)
    {
        // AuthenticationStateChanged handlers may run outside the Blazor renderer sync context.
        // Wrap all UI-affecting state updates in InvokeAsync to avoid InvalidOperationException.
        _ = InvokeAsync(async () =>
        {
            // Cleared so the guard lets the flags be recomputed for the new user. The result of
            // InvokeAsync is discarded, so the handler returns before the work completes.
            _permissionsInitialized = false;
            await EnsurePermissionsInitializedAsync();
            StateHasChanged();
        });
    }


    /// <summary>
    /// 设置面包屑导航的项目。
    /// </summary>
    protected virtual Task SetBreadcrumbItemsAsync()
    {
        // Assigns only when the list is null, keeping any items already added.
        BreadcrumbItems ??= [];
        return Task.CompletedTask;
    }

    /// <summary>
    /// 显示成功的消息。
    /// </summary>
    /// <param name="content">消息内容。</param>
    protected async Task SuccessMessageAsync(string content)
    {
        // Uses the synchronous Success call, unlike the warn and error helpers, which await the
        // async variants.
        MessageService.Success(content);
    }

    /// <summary>
    /// 显示警告消息。
    /// </summary>
    /// <param name="content">消息内容。</param>
    protected async Task WarnMessageAsync(string content)
    {
        await MessageService.WarnAsync(content);
    }

    /// <summary>
    /// 显示错误消息。
    /// </summary>
    /// <param name="content">消息内容。</param>
    protected async Task ErrorMessageAsync(string content)
    {
        await MessageService.ErrorAsync(content);
    }

    /// <summary>
    /// 显示通知消息。
    /// </summary>
    /// <param name="title">消息标题。</param>
    /// <param name="description">消息描述（可选）。</param>
    /// <param name="type">通知类型（默认为Info）。</param>
    /// <param name="placement">通知位置（默认为TopRight）。</param>
    protected async Task NotificationAsync(
        string title,
        string? description = null,
        NotificationType type = NotificationType.Info,
        NotificationPlacement placement = NotificationPlacement.TopRight)
    {
        // Opens a notification with the given title, optional description, type and position.
        await NotificationService.Open(new NotificationConfig
        {
            Message = title,
            Description = description,
            NotificationType = type,
            Placement = placement
        });
    }

    /// <summary>
    /// 保存文件并下载到客户端。
    /// </summary>
    /// <param name="fileName">文件名。</param>
    /// <param name="fileBytes">文件字节数组。</param>
    protected async Task SaveAsFileAsync(string fileName, byte[] fileBytes)
    {
        // The whole file is encoded in memory as base64, which is about a third larger than the
        // raw bytes (3 bytes become 4 characters). The JavaScript function saveAsFile then
        // receives the name and that text.
        var fileBase64 = Convert.ToBase64String(fileBytes);
        await JSRuntime.InvokeVoidAsync("saveAsFile", fileName, fileBase64);
    }

    /// <summary>
    /// 触发文件下载。
    /// </summary>
    /// <param name="url">文件的URL。</param>
    protected async Task TriggerFileDownloadAsync(string url)
    {
        // GatewayUrl loses any trailing '/'. An absolute url (anything starting with "http",
        // including https) passes through unchanged; otherwise the url is appended directly with
        // no separator added. Example: gateway "G/" plus "/f/1" gives "G/f/1".
        var gatewayUrl = AppOptions.Value.GatewayUrl?.TrimEnd('/');
        var resolvedUrl = string.IsNullOrWhiteSpace(gatewayUrl) || url.StartsWith("http", StringComparison.OrdinalIgnoreCase)
            ? url
            : $"{gatewayUrl}{url}";
        await JSRuntime.InvokeVoidAsync("triggerFileDownload", string.Empty, resolvedUrl);
    }

    protected async Task TryCatchAsync(Func<Task> action, bool throwException = false, bool showloading = true)
    {
        // Adapts a void action to the generic overload by returning a dummy value, so both share
        // one error path.
        await TryCatchAsync(async () =>
        {
            await action.Invoke();
            return 1;
        }, throwException, showloading);
    }

    /// <summary>
    /// 尝试执行一个异步操作，并处理可能发生的异常。
    /// </summary>
    /// <param name="action">要执行的异步操作。</param>
    /// <param name="throwException">指示是否重新抛出异常的标志。</param>
    protected async Task<T> TryCatchAsync<T>(Func<Task<T>> action,
        bool throwException = false, bool showloading = true)
    {
        try
        {
            // Only when showloading is true does the call touch IsLoading, so background work such
            // as LoadAuxDataOnceAsync leaves the page state alone.
            if (showloading)
            {
                IsLoading = true;
                LoadingMessage = "正在处理...";
            }

            var result = await action.Invoke();
            return result;
        }
        catch (AbpValidationException ex)
        {
            // With throwException, every catch rethrows the original exception and shows no
            // message. Otherwise the exception is turned into an error message and the method
            // falls through to return default.
            if (throwException)
                throw;
            // All validation messages are joined with "~" into one error line.
            await ErrorMessageAsync(string.Join("~", ex.ValidationErrors.Select(t => t.ErrorMessage)));
        }
        catch (UserFriendlyException ex)
        {
            if (throwException)
                throw;
            await ErrorMessageAsync(ex.Message);
        }
        catch (BusinessException ex)
        {
            if (throwException)
                throw;
            await ErrorMessageAsync(ex.Message);
        }
        catch (TimeoutRejectedException)
        {
            if (throwException)
                throw;
            await ErrorMessageAsync("服务长时间没反应,请求取消!");
        }
        catch (AbpAuthorizationException ex)
        {
            if (throwException)
                throw;
            await ErrorMessageAsync("功能未授权" + ex.Message);
        }
        catch (AbpRemoteCallException ex)
        {
            if (throwException)
                throw;
            // A 401 sends the user to the login page with the current address escaped into
            // returnUrl. forceLoad makes it a full page load.
            if (ex.HttpStatusCode == 401)
            {
                // 401 Unauthorized 错误，需要重定向到登录页面
                // 这种情况通常发生在刷新页面时，Cookie 还未准备好
                Logger.LogWarning("检测到 401 Unauthorized 错误，正在重定向到登录页面。当前 URL: {CurrentUrl}", NavManager.Uri);

                // 使用当前 URL 作为返回 URL
                var returnUrl = Uri.EscapeDataString(NavManager.Uri);

                // 强制导航到登录页面（使用 forceLoad: true 确保重新加载）
                await NavigateTo($"account/login?returnUrl={returnUrl}", forceLoad: true);
            }
            else if (ex.HttpStatusCode == 403)
            {
                // For 403, 400 and 500 the server's own error message is preferred, with a fixed
                // text used when it is blank.
                var message = ex.Error?.Message;
                await ErrorMessageAsync(string.IsNullOrWhiteSpace(message) ? "没有访问接口的权限!" : message);
            }
            else if (ex.HttpStatusCode == 400)
            {
                var message = ex.Error?.Message;
                await ErrorMessageAsync(string.IsNullOrWhiteSpace(message) ? "输入参数无效!" : message);
            }
            else if (ex.HttpStatusCode == 404)
            {
                await ErrorMessageAsync("远程服务无法访问!");
            }
            else if (ex.HttpStatusCode == 500)
            {
                var message = ex.Error?.Message;
                await ErrorMessageAsync(string.IsNullOrWhiteSpace(message) ? "远程服务异常!" : message);
            }
            else if (ex.HttpStatusCode == 501)
            {
                await ErrorMessageAsync("远程服务异常");
            }
            else if (RemoteServiceErrorHelper.IsServiceUnavailable(ex))
            {
                Logger.LogWarning(ex, "远程服务不可用（HTTP {StatusCode}）。", ex.HttpStatusCode);
                await ErrorMessageAsync("后端服务暂时不可用（可能正在重启或维护），请稍后重试。");
            }
            else
            {
                await ErrorMessageAsync($"远程服务访问~{ex.Message}");
            }
        }
        catch (Exception ex)
        {
            if (throwException)
                throw;
            // Exceptions not caught by the clauses above are classified by
            // RemoteServiceErrorHelper: unavailable or timed-out services get a friendly text and
            // a log entry, and everything else shows its raw message.
            if (RemoteServiceErrorHelper.IsServiceUnavailable(ex) || RemoteServiceErrorHelper.IsTimeout(ex))
            {
                Logger.LogWarning(ex, "调用远程服务失败（服务不可用或超时）。");
                await ErrorMessageAsync(RemoteServiceErrorHelper.GetFriendlyMessage(ex));
            }
            else
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                {
                    // The inner message is appended directly with no separator.
                    message += ex.InnerException.Message;
                }

                await ErrorMessageAsync($"异常 : {message}");
            }
        }
        finally
        {
            // Runs on success, on handled failure and on rethrow alike, so the loading state is
            // always cleared.
            if (showloading)
                IsLoading = false;
        }

        // Reached only after a handled exception. Callers of the generic form must treat default
        // (null, 0, false) as failure.
        return default!;
    }

    protected async Task NavigateTo(string uri, bool forceLoad = false)
    {
        // Behaves like GoToPage, but tolerates a null NavManager.
        NavManager?.NavigateTo(uri,forceLoad);
    }

    public virtual async Task OnOkAsync()
    {
        // Placeholder reply for subclasses that do not override the submit action.
        await MessageService.SuccessAsync("提交未实现");
    }

    // 释放组件资源
    public virtual async ValueTask DisposeAsync()
    {
        // Detaches the handler only if OnInitializedAsync attached it, so disposing before
        // initialization is harmless.
        if (_authStateSubscribed)
        {
            AuthenticationStateProvider.AuthenticationStateChanged -= OnAuthenticationStateChanged;
            _authStateSubscribed = false;
        }
    }

    #region 配置变量

    protected virtual async Task SetConfigurationValueAsync()
    {
        // Each setting falls back to a built-in default when missing. EnsureEndsWith adds '/' only
        // if absent, so "x" becomes "x/" and "x/" stays as is.
        CdnUrl = (WebConfiguration.GetValue("Settings:CdnUrl", "https://cdn.cn")!).EnsureEndsWith('/');
        RemoteFileUrl = (WebConfiguration.GetValue("Settings:FileServiceApi", "https://file.cn")!).EnsureEndsWith('/');
    }

    #endregion

    #region 权限定义

    /// <summary>
    /// Treats any failure of the authorization check as denied, logging it rather than propagating
    /// it.
    /// </summary>
    protected async Task<bool> CheckPolicyAsync(string policyName)
    {
        try
        {
            return await AuthorizationService.IsGrantedAsync(policyName);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "权限检查失败：{PolicyName}", policyName);
            return false;
        }
    }

    protected virtual async Task SetPermissionsAsync()
    {
        // When the AllowAnonymousAll setting is true, all ten flags are set to true and no policy
        // is checked.
        if (WebConfiguration.GetValue("AllowAnonymousAll", false))
        {
            Logger.LogWarning("已启用 AllowAnonymousAll，前端权限检查已放行。");
            AllowAllFrontendPermissions();
            return;
        }

        // These five names are assigned on every pass, replacing any values set before this method
        // runs.
        ImitateDataPolicyName = "SuperManagement.DevelopmentManagements.ImitateData";
        DatapushPolicyName = "SuperManagement.DevelopmentManagements.Datapush";
        MenuBuildPolicyName = "SuperManagement.DevelopmentManagements.MenuBuild";
        SelfserviceNewPolicyName = "SuperManagement.SelfserviceManagements.New";
        SelfserviceEditPolicyName = "SuperManagement.SelfserviceManagements.Edit";

        // A null policy name skips its check and leaves the flag at its current value, which is
        // false unless set elsewhere.
        if (CreatePolicyName != null)
        {
            HasCreatePermission = await CheckPolicyAsync(CreatePolicyName);
        }

        if (UpdatePolicyName != null)
        {
            HasUpdatePermission = await CheckPolicyAsync(UpdatePolicyName);
        }

        if (DeletePolicyName != null)
        {
            HasDeletePermission = await CheckPolicyAsync(DeletePolicyName);
        }

        if (ExcelExportPolicyName != null)
        {
            HasExcelExportPermission = await CheckPolicyAsync(ExcelExportPolicyName);
        }

        // Import has no policy of its own; it copies the create result, so it must come after the
        // create check.
        HasExcelImportPermission = HasCreatePermission;

        if (ImitateDataPolicyName != null)
        {
            HasImitateDataPermission = await CheckPolicyAsync(ImitateDataPolicyName);
        }

        if (DatapushPolicyName != null)
        {
            HasDatapushPermission = await CheckPolicyAsync(DatapushPolicyName);
        }

        if (MenuBuildPolicyName != null)
        {
            HasMenuBuildPermission = await CheckPolicyAsync(MenuBuildPolicyName);
        }

        if (SelfserviceNewPolicyName != null)
        {
            HasSelfserviceNewPermission = await CheckPolicyAsync(SelfserviceNewPolicyName);
        }

        if (SelfserviceEditPolicyName != null)
        {
            HasSelfserviceEditPermission = await CheckPolicyAsync(SelfserviceEditPolicyName);
        }
    }

    protected string? CreatePolicyName { get; set; }
    protected string? UpdatePolicyName { get; set; }
    protected string? DeletePolicyName { get; set; }
    protected string? ExcelExportPolicyName { get; set; }
    protected string? ImitateDataPolicyName { get; set; }
    protected string? DatapushPolicyName { get; set; }
    protected string? MenuBuildPolicyName { get; set; }

    protected string? SelfserviceNewPolicyName { get; set; }
    protected string? SelfserviceEditPolicyName { get; set; }
    public bool HasCreatePermission { get; set; }

    public bool HasUpdatePermission { get; set; }

    public bool HasDeletePermission { get; set; }

    public bool HasExcelImportPermission { get; set; }

    public bool HasExcelExportPermission { get; set; }

    public bool HasImitateDataPermission { get; set; }
    public bool HasDatapushPermission { get; set; }
    public bool HasMenuBuildPermission { get; set; }

    public bool HasSelfserviceNewPermission { get; set; }
    public bool HasSelfserviceEditPermission { get; set; }
    /// <summary>
    /// Sets every permission flag to true; used only by the AllowAnonymousAll path.
    /// </summary>
    private void AllowAllFrontendPermissions()
    {
        HasCreatePermission = true;
        HasUpdatePermission = true;
        HasDeletePermission = true;
        HasExcelImportPermission = true;
        HasExcelExportPermission = true;
        HasImitateDataPermission = true;
        HasDatapushPermission = true;
        HasMenuBuildPermission = true;
        HasSelfserviceNewPermission = true;
        HasSelfserviceEditPermission = true;
    }

    #endregion

    #region 页面跳转

    /// <summary>
    /// 跳转指定页面
    /// </summary>
    /// <param name="url"></param>
    protected void GoToPage(string url, bool forceLoad = false)
    {
        NavManager.NavigateTo(url, forceLoad);
    }

    #endregion

    #region 弹窗标题模板

    /// <summary>
    /// Renders the title as plain text. AddContent encodes it, so markup inside the title is not
    /// interpreted.
    /// </summary>
    protected RenderFragment<string> ModalTitleFragment = modalTitle => builder =>
    {
        builder.AddContent(0, modalTitle);
    };

    /// <summary>
    /// Places an icon before the title in an inline flex row. The image markup is a fixed literal,
    /// and the title still goes through AddContent as encoded text.
    /// </summary>
    protected RenderFragment<string> CreateModalTitleFragment = modalTitle => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: inline-flex; align-items: center; gap: 8px;");
        builder.AddMarkupContent(2, @"<img src=""/_content/Oblalix.Web.UI/svg/modal-title-create.svg"" width=""4"" height=""20"" alt="""" style=""flex-shrink:0;"">");
        builder.AddContent(3, modalTitle);
        builder.CloseElement();
    };

    /// <summary>
    /// Same layout as the create variant, with the edit icon at 18×18.
    /// </summary>
    protected RenderFragment<string> EditModalTitleFragment = modalTitle => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: inline-flex; align-items: center; gap: 8px;");
        builder.AddMarkupContent(2, @"<img src=""/_content/Oblalix.Web.UI/svg/modal-title-edit.svg"" width=""18"" height=""18"" alt="""" style=""flex-shrink:0;"">");
        builder.AddContent(3, modalTitle);
        builder.CloseElement();
    };

    /// <summary>
    /// Same layout as the create variant, with the detail icon at 16×16.
    /// </summary>
    protected RenderFragment<string> DetailModalTitleFragment = modalTitle => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: inline-flex; align-items: center; gap: 8px;");
        builder.AddMarkupContent(2, @"<img src=""/_content/Oblalix.Web.UI/svg/modal-title-detail.svg"" width=""16"" height=""16"" alt="""" style=""flex-shrink:0;"">");
        builder.AddContent(3, modalTitle);
        builder.CloseElement();
    };

    #endregion
}
