namespace Oblalix.Web.Foundation;

/// <summary>
/// 组件库的本地化资源（BaseLocalizationResource.resx）
/// </summary>
public class BaseLocalizationResource
{
}
