namespace Oblalix.Web.UI.Tests;

public class BreadcrumbTests
{
    [Fact]
    public void Resolve_LongestRegisteredPrefixWinsOnWholeSegments()
    {
        BreadcrumbHome.Register(" /sales/ ", "/sales/home");
        BreadcrumbHome.Register("/sales/orders", "/sales/orders/home");

        Assert.Equal("/sales/orders/home", BreadcrumbHome.Resolve("http://x/sales/orders/7?a=1"));
        Assert.Equal("/sales/home", BreadcrumbHome.Resolve("/sales/x"));
        Assert.Equal("/", BreadcrumbHome.Resolve("/salesreport"));
    }
}
