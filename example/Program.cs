/*
 * Sets up the example app. It registers Razor components with interactive server rendering,
 * AntDesign, HTTP clients and localization, and the library's layout, helper and exception
 * services. It also registers ABP-style settings, features, GUIDs and sign-in, and the item store
 * with its two app services. It then builds the app and maps antiforgery, static assets and the
 * App component.
 */
using Oblalix.AspNetCore.Components;
using Oblalix.Web.Foundation;
using Oblalix.Web.UI;
using Oblalix.Web.UI.Example.Components;
using Oblalix.Web.UI.Example.Services;
using StandIns.SignIn;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Features;
using Volo.Abp.Guids;
using Volo.Abp.Localization;
using Volo.Abp.Settings;

var builder = WebApplication.CreateBuilder(args);
// The library's and AntDesign's static files are served from their packages in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddAntDesign();
builder.Services.AddHttpClient();
builder.Services.AddLocalization();
builder.Services.Configure<AbpLocalizationOptions>(o => o.DefaultResourceType = typeof(BaseLocalizationResource));
builder.Services.Configure<AppOptions>(builder.Configuration.GetSection("App"));
// Scoped, so each circuit gets its own zen-mode flag; the title is read from App:Title for each
// new scope and becomes empty when missing.
builder.Services.AddScoped(_ => new LayoutStateService { AppTitle = builder.Configuration["App:Title"] ?? string.Empty });
builder.Services.AddSingleton<FakeHelper>();
builder.Services.AddSingleton<IAppHelper, AppHelper>();
builder.Services.AddScoped<IWeExceptionInformer, WeExceptionInformer>();
builder.Services.AddTransient<IAbpLazyServiceProvider, AbpLazyServiceProvider>();
builder.Services.AddSingleton<ISettingProvider, ConfigurationSettingProvider>();
builder.Services.AddSingleton<IFeatureChecker, FeatureChecker>();
builder.Services.AddSingleton<IGuidGenerator, SimpleGuidGenerator>();
builder.Services.AddConfigurationSignIn();

// One instance for the whole process, so concurrent circuits edit the same List; the scoped
// services below take its Sync lock for that reason.
builder.Services.AddSingleton<ItemStore>();
builder.Services.AddScoped<IItemAppService, ItemAppService>();
builder.Services.AddScoped<IExcelImportAppService, ItemImportAppService>();

// BreadcrumbHome is static, so this registration holds before the app is built and for every page
// under /items.
BreadcrumbHome.Register("/items", "/items");

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
