/*
 * Export button that passes the export request to the OnExportItems callback and ignores clicks
 * while an export is running.
 */
using AntDesign;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.AspNetCore.Components;
using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

public partial class ExportComponent : WeComponentBase
{
    [Parameter]
    public EventCallback<MouseEventArgs> OnExportItems { get; set; }
    /// <summary>
    /// True while an export is in progress, so a second call during that time returns immediately.
    /// </summary>
    private bool _isExporting;

    private async Task HandleExportAsync()
    {
        if (_isExporting)
        {
            return;
        }

        _isExporting = true;
        try
        {
            await OnExportItems.InvokeAsync();
        }
        finally
        {
            // Reset in finally so that a failing callback does not leave exporting blocked.
            _isExporting = false;
        }
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        LocalizationResource = typeof(BaseLocalizationResource);
    }
}
