/*
 * Back-button component whose GoBack sends the browser to Url through the injected
 * NavigationManager.
 */
using Microsoft.AspNetCore.Components;
using Oblalix.AspNetCore.Components;

namespace Oblalix.Web.UI;

public partial class BackButton : WeComponentBase
{
    [Parameter]
    public string? Url { get; set; }

    [Parameter]
    public string? Text { get; set; }

    [Parameter]
    public string Appearance { get; set; } = "default";

    [Parameter]
    public string Size { get; set; } = "medium";

    private void GoBack()
    {
        // A null, empty or whitespace Url makes GoBack do nothing.
        if (!string.IsNullOrWhiteSpace(Url))
        {
            Nav.NavigateTo(Url);
        }
    }

    [Inject]
    private NavigationManager Nav { get; set; } = null!;
}
