// Sign-in stand-in: the example has no identity server, so the signed-in user and his permission
// claims come from configuration ("SignIn:UserName", "SignIn:Permissions"), and every permission
// name is an authorization policy that the user holds when he has that claim.
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;

namespace StandIns.SignIn;

public class ConfigurationAuthenticationStateProvider : AuthenticationStateProvider, IDisposable
{
    public const string PermissionClaim = "permission";

    private readonly IConfiguration _configuration;
    private readonly IDisposable _reloadRegistration;

    public ConfigurationAuthenticationStateProvider(IConfiguration configuration)
    {
        _configuration = configuration;
        // An edited sign-in section is a changed sign-in: the components re-check their permissions.
        _reloadRegistration = ChangeToken.OnChange(configuration.GetReloadToken,
            () => NotifyAuthenticationStateChanged(GetAuthenticationStateAsync()));
    }

    public override Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        var userName = _configuration["SignIn:UserName"];
        if (string.IsNullOrWhiteSpace(userName))
        {
            return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())));
        }

        var claims = new List<Claim> { new(ClaimTypes.Name, userName) };
        claims.AddRange((_configuration.GetSection("SignIn:Permissions").Get<string[]>() ?? [])
            .Select(permission => new Claim(PermissionClaim, permission)));
        return Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Configuration"))));
    }

    public void Dispose() => _reloadRegistration.Dispose();
}

/// <summary>
/// Any policy name that is not registered otherwise requires the permission claim of that name.
/// </summary>
public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    public override async Task<AuthorizationPolicy?> GetPolicyAsync(string policyName) =>
        await base.GetPolicyAsync(policyName)
        ?? new AuthorizationPolicyBuilder().RequireClaim(ConfigurationAuthenticationStateProvider.PermissionClaim, policyName).Build();
}

public static class ConfigurationSignInExtensions
{
    public static IServiceCollection AddConfigurationSignIn(this IServiceCollection services)
    {
        services.AddAuthorizationCore();
        services.AddCascadingAuthenticationState();
        services.AddSingleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>();
        services.AddScoped<AuthenticationStateProvider, ConfigurationAuthenticationStateProvider>();
        return services;
    }
}
