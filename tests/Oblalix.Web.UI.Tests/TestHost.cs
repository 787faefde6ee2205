/*
 * Sets up the bUnit context that every UI test inherits. It provides configuration from an
 * in-memory dictionary, the AntDesign, localization and ABP services the components inject, an
 * authorized user and loose JS interop. It also renders an AntContainer whose markup shows
 * messages, modals and drawers. Alongside it sit the Row DTO and an in-memory row service that
 * logs each call as text and can be told to fail once.
 */
using System.ComponentModel.DataAnnotations;
using Bunit.TestDoubles;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Oblalix.AspNetCore.Components;
using Volo.Abp.Application.Dtos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Features;
using Volo.Abp.Guids;
using Volo.Abp.Localization;
using Volo.Abp.Settings;

namespace Oblalix.Web.UI.Tests;

/// <summary>
/// Registers what the library's components inject, as the example host does, and renders the
/// AntDesign container so that messages, notifications, modals and drawers show.
/// </summary>
public abstract class UiTestContext : BunitContext
{
    /// <summary>
    /// Entries under App bind to AppOptions, while entries under Settings are read by the
    /// configuration setting provider and set the table's size and border.
    /// </summary>
    protected readonly Dictionary<string, string?> Settings = new()
    {
        ["App:GatewayUrl"] = "http://gw/",
        ["App:UploadUrl"] = "http://gw/upload",
        ["Settings:App.TableStyle.TableSize"] = "Small",
        ["Settings:App.TableStyle.Bordered"] = "False",
    };

    protected readonly IConfiguration Configuration;
    protected readonly BunitAuthorizationContext Auth;
    protected readonly IRenderedComponent<AntContainer> Container;

    protected UiTestContext()
    {
        // The field initializers for Settings and Service have already run at this point, so both
        // are ready here.
        var configuration = Configuration = new ConfigurationBuilder().AddInMemoryCollection(Settings).Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddAntDesign();
        Services.AddLocalization();
        Services.Configure<AbpLocalizationOptions>(o => o.DefaultResourceType = typeof(BaseLocalizationResource));
        Services.Configure<AppOptions>(configuration.GetSection("App"));
        Services.AddSingleton(new LayoutStateService { AppTitle = "AppTitle" });
        Services.AddSingleton<FakeHelper>();
        Services.AddSingleton<IAppHelper, AppHelper>();
        Services.AddTransient<IAbpLazyServiceProvider, AbpLazyServiceProvider>();
        Services.AddSingleton<ISettingProvider, ConfigurationSettingProvider>();
        Services.AddSingleton<IFeatureChecker, FeatureChecker>();
        Services.AddSingleton<IGuidGenerator, SimpleGuidGenerator>();
        Services.AddScoped<IWeExceptionInformer, WeExceptionInformer>();
        // The same fake instance is shared by the pages and by each test's own assertions.
        Services.AddSingleton(Service);
        Auth = AddAuthorization();
        Auth.SetAuthorized("tester");
        // Loose mode lets unconfigured JS calls return defaults instead of failing, while tests
        // can still verify calls such as saveAsFile.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // AntDesign's selects and grids measure their elements through JS.
        JSInterop.Setup<AntDesign.JsInterop.HtmlElement>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.JsInterop.DomRect>(_ => true).SetResult(new());
        JSInterop.Setup<AntDesign.JsInterop.Window>(_ => true).SetResult(new());
        // Components render as interactive by default; a test can switch to a static renderer
        // before rendering.
        SetRendererInfo(new RendererInfo("Server", true));
        Container = Render<AntContainer>();
        // Messages close after a hundredth of a second.
        Get<MessageService>().Config(new MessageGlobalConfig { Duration = 0.01 });
    }

    protected readonly FakeRowService Service = new();

    protected string Shown => Container.Markup;

    protected T Get<T>() where T : notnull => ((IServiceProvider)Services).GetRequiredService<T>();

    /// <summary>
    /// Renders the test list page at "/items", with "?size=&amp;index=" when a size is given.
    /// </summary>
    protected IRenderedComponent<TestListPage> RenderPage(int? size = null, int? index = null)
    {
        // Navigating before rendering lets the page read size and index from the URL; index
        // defaults to 1.
        Get<NavigationManager>().NavigateTo(size is null ? "/items" : $"/items?size={size}&index={index ?? 1}");
        return Render<TestListPage>();
    }
}

public class Row : IEntityDto<int>
{
    public int Id { get; set; }

    /// <summary>
    /// The Required rule and its display name produce the validation message the dialog tests
    /// expect.
    /// </summary>
    [Required]
    [Display(Name = "名称")]
    public string? Name { get; set; }

    public string? Code { get; set; }

    public int Stock { get; set; }

    public bool Locked { get; set; }
}

/// <summary>
/// In-memory rows; Refuse makes the next call throw.
/// </summary>
public class FakeRowService : IOneAppService<int>
{
    public List<Row> Rows { get; } = Enumerable.Range(1, 20).Select(i => new Row { Id = i, Name = $"R{i}" }).ToList();
    public List<string> Calls { get; } = [];
    public Exception? Refuse { get; set; }

    public Task<PagedResultDto<Row>> GetListAsync(int skip, int take, string? sorting, string? filter)
    {
        // The call is logged before any refusal, so a refused call still appears in Calls. Sorting
        // and filter are only logged, and the total always counts all rows.
        Calls.Add($"list {skip} {take} {sorting} {filter}");
        Throw();
        return Task.FromResult(new PagedResultDto<Row>(Rows.Count, Rows.Skip(skip).Take(take).ToList()));
    }

    public Task DeleteAsync(int id)
    {
        Calls.Add($"delete {id}");
        Throw();
        Rows.RemoveAll(x => x.Id == id);
        return Task.CompletedTask;
    }

    public Task<int> DeleteManyAsync(IEnumerable<int> ids)
    {
        Calls.Add("deleteMany " + string.Join(",", ids));
        Throw();
        var set = ids.ToHashSet();
        // Returns how many rows were removed, which is zero for unknown Ids.
        return Task.FromResult(Rows.RemoveAll(x => set.Contains(x.Id)));
    }

    private void Throw()
    {
        if (Refuse is { } ex)
        {
            // Refuse is cleared before throwing, so only the next call fails.
            Refuse = null;
            throw ex;
        }
    }
}
