/*
 * Excel import toolbar item that downloads the import template from AppService and imports an
 * uploaded file by its key. After a successful import it notifies the parent through OnImported.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Oblalix.Web.Foundation;

namespace Oblalix.Web.UI;

public partial class ExcelImportToolbarItem : AppComponentBasic
{
    [Parameter]
    public IExcelImportAppService AppService { get; set; } = null!;

    [Parameter]
    public EventCallback OnImported { get; set; }

    [Parameter]
    public string? ImportTaskCenterUrl { get; set; }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        LocalizationResource = typeof(BaseLocalizationResource);
    }

    private async Task DownloadTemplateAsync()
    {
        var result = await AppService.DownloadImportTemplateAsync();
        // A null result or an empty byte array is reported as a failure instead of saving an empty
        // file.
        if (result?.FileByte is not { Length: > 0 })
        {
            await WarnMessageAsync("导入模板生成失败，请稍后重试");
            return;
        }

        // ResultsTips supplies the download file name, and a blank value falls back to the default
        // template name.
        var fileName = string.IsNullOrWhiteSpace(result.ResultsTips) ? "导入模板.xlsx" : result.ResultsTips;
        await SaveAsFileAsync(fileName, result.FileByte);
    }

    private async Task<ImportResult> HandleImportByFileKeyAsync(string fileKey)
    {
        var result = await AppService.ImportByFileKeyAsync(new ExcelImportDto { Key = fileKey });
        // OnImported runs only on success, and the result is returned either way.
        if (result.IsSuccessful && OnImported.HasDelegate)
        {
            await OnImported.InvokeAsync();
        }

        return result;
    }
}
