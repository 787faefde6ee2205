using Volo.Abp.AspNetCore.Components;

namespace Oblalix.AspNetCore.Components;

/// <summary>
/// Base of the library's components.
/// </summary>
public abstract class WeComponentBase : AbpComponentBase
{
}

/// <summary>
/// Shows an exception to the user.
/// </summary>
public interface IWeExceptionInformer
{
    Task InformAsync(Exception exception);
}
