// Stand-in for Volo.Abp.AspNetCore.Components (not served here): the component base the library derives from.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Localization;

namespace Volo.Abp.AspNetCore.Components;

public abstract class AbpComponentBase : OwningComponentBase
{
    [Inject] private IStringLocalizerFactory StringLocalizerFactory { get; set; } = null!;
    [Inject] private IOptions<AbpLocalizationOptions> LocalizationOptions { get; set; } = null!;
    [Inject] private ILoggerFactory LoggerFactory { get; set; } = null!;
    [Inject] private IAuthorizationService AspNetAuthorizationService { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthenticationStates { get; set; } = null!;

    private IStringLocalizer? _localizer;
    private Type? _localizerResource;
    private ILogger? _logger;

    protected Type? LocalizationResource { get; set; }

    /// <summary>
    /// Follows LocalizationResource, so a resource set after construction takes effect.
    /// </summary>
    protected IStringLocalizer L
    {
        get
        {
            var resource = LocalizationResource ?? LocalizationOptions.Value.DefaultResourceType
                ?? throw new AbpException("No localization resource is set and no default resource is configured.");
            if (_localizer == null || _localizerResource != resource)
            {
                _localizer = StringLocalizerFactory.Create(resource);
                _localizerResource = resource;
            }

            return _localizer;
        }
    }

    protected ILogger Logger => _logger ??= LoggerFactory.CreateLogger(GetType().FullName!);

    /// <summary>
    /// ABP's own component base exposes an IAuthorizationService here; this stub instead returns a
    /// new PolicyChecker on each read, which checks only a named policy for the current user.
    /// </summary>
    protected PolicyChecker AuthorizationService => new(AspNetAuthorizationService, AuthenticationStates);

    /// <summary>
    /// Evaluates an ASP.NET Core authorization policy for the user of the current authentication state.
    /// </summary>
    public class PolicyChecker(IAuthorizationService authorizationService, AuthenticationStateProvider authenticationStates)
    {
        public async Task<bool> IsGrantedAsync(string policyName)
        {
            var state = await authenticationStates.GetAuthenticationStateAsync();
            return (await authorizationService.AuthorizeAsync(state.User, policyName)).Succeeded;
        }
    }
}
