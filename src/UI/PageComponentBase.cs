/*
 * Loads a page's DTO only once the component is interactive, so the prerender pass makes no
 * request. OnParametersSetAsync requests the load, and OnAfterRenderAsync acts as a one-time
 * fallback when that lifecycle step did not request it. LoadDataAsync fills Result from the
 * abstract FillPageDataAsync and re-renders.
 */
using Oblalix.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Volo.Abp.Application.Services;
using Volo.Abp.AspNetCore.Components;

namespace Oblalix.Web.UI;
public abstract partial class PageComponentBase<TService, TDto> : AppComponentBase<TService> where TService : IApplicationService where TDto : class
{
    protected TDto Result { get; set; } = default!;
    /// <summary>
    /// Becomes true on the first interactive load request and is never reset, so the after-render
    /// fallback runs at most once.
    /// </summary>
    private bool _initialDataLoadRequested;

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();

        // SSR 阶段会经历 Prerender -> Interactive 重渲染。
        // 仅在交互期再走一次初始化，避免请求流不可用导致内容丢失。
        if (!IsInteractive)
        {
            return;
        }

        _initialDataLoadRequested = true;
        await LoadDataIfNeededAsync(LoadDataAsync, false, true, true);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);

        // Skips the fallback when a load was already requested, the component is still
        // prerendering, or Result already holds data.
        if (_initialDataLoadRequested || !IsInteractive || Result is not null)
        {
            return;
        }
        
        // 首次渲染可能跳过 ParamsSet 生命周期，
        // 这里补一次初始化，确保开启 SSR 后页面仍会拉取数据。
        _initialDataLoadRequested = true;
        await LoadDataIfNeededAsync(LoadDataAsync, false, true, true);
        // Re-renders so the freshly loaded Result appears without waiting for another event.
        StateHasChanged();
    }

    /// <summary>
    /// 加载页面初始化数据，由子类实现填充逻辑。
    /// </summary>
    protected async Task LoadDataAsync()
    {
        IsLoading = true;
        // Shows the loading state around the derived class's fill, then re-renders through
        // InvokeAsync.
        Result = await FillPageDataAsync();
        IsLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 抽象方法：子类必须实现数据填充逻辑
    /// </summary>
    protected abstract Task<TDto> FillPageDataAsync();
}
