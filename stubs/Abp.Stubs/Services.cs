// Stand-in for Volo.Abp.Settings, Volo.Abp.Features, Volo.Abp.Guids and Volo.Abp.Localization (not served here).
using Microsoft.Extensions.Configuration;

namespace Volo.Abp.Settings
{
    public interface ISettingProvider
    {
        Task<string?> GetOrNullAsync(string name);
    }

    /// <summary>
    /// Answers a setting from the configuration key "Settings:&lt;name&gt;".
    /// </summary>
    public class ConfigurationSettingProvider(IConfiguration configuration) : ISettingProvider
    {
        public Task<string?> GetOrNullAsync(string name) => Task.FromResult(configuration[$"Settings:{name}"]);
    }
}

namespace Volo.Abp.Features
{
    public interface IFeatureChecker
    {
    }

    public class FeatureChecker : IFeatureChecker
    {
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
    }

    public class SimpleGuidGenerator : IGuidGenerator
    {
    }
}

namespace Volo.Abp.Localization
{
    public class AbpLocalizationOptions
    {
        /// <summary>
        /// The resource that components use while they name none of their own.
        /// </summary>
        public Type? DefaultResourceType { get; set; }
    }
}
