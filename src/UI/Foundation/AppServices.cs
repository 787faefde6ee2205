/*
 * Declares contracts and DTOs shared by pages and app services: delete calls keyed by TKey,
 * template download and import by file key, the import result, uploaded file info, and select
 * options.
 */
using Volo.Abp.Application.Services;

namespace Oblalix.Web.Foundation;

public interface IOneAppService<TKey> : IApplicationService
{
    Task DeleteAsync(TKey id);

    Task<int> DeleteManyAsync(IEnumerable<TKey> ids);
}

public interface IExcelImportAppService : IApplicationService
{
    Task<ImportResult> DownloadImportTemplateAsync();

    Task<ImportResult> ImportByFileKeyAsync(ExcelImportDto input);
}

public class ExcelImportDto
{
    public string Key { get; set; } = string.Empty;
}

/// <summary>
/// One type serves both import calls. The template comes back in FileByte with its file name in
/// ResultsTips, and a failed import puts the error workbook in FileByte with a message in
/// ResultsTips.
/// </summary>
public class ImportResult
{
    public bool IsSuccessful { get; set; }

    public byte[]? FileByte { get; set; }

    public string? ResultsTips { get; set; }
}

/// <summary>
/// 文件网关上传后返回的文件信息
/// </summary>
public class UploadFileInfo
{
    public string? Key { get; set; }

    public string? Url { get; set; }

    public string? FileName { get; set; }
}

public class OptionDto
{
    public string? Name { get; set; }

    /// <summary>
    /// Typed as object so option values of any type fit; the item categories use string codes.
    /// </summary>
    public object? Value { get; set; }

    public bool Disabled { get; set; }
}
