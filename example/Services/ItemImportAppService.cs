/*
 * Implements the item Excel import. DownloadImportTemplateAsync writes a one-row sample workbook
 * from ImportRow. ImportByFileKeyAsync fetches an uploaded workbook from the file gateway by its
 * key, reads the rows with MiniExcel and checks every row. It adds items to the shared ItemStore
 * only when all rows pass; otherwise it returns a workbook listing the failing rows and changes
 * nothing. Store access uses the same Sync lock as ItemAppService.
 */
using Microsoft.Extensions.Options;
using MiniExcelLibs;
using MiniExcelLibs.Attributes;
using Oblalix.Web.Foundation;
using Volo.Abp;

namespace Oblalix.Web.UI.Example.Services;

/// <summary>
/// 物料导入：模板、按文件网关的文件 Key 导入
/// </summary>
public class ItemImportAppService(ItemStore store, IHttpClientFactory httpClientFactory, IOptions<AppOptions> appOptions) : IExcelImportAppService
{
    public class ImportRow
    {
        /// <summary>
        /// ExcelColumnName ties each property to a header cell, so the template and the import use
        /// the same Chinese headers.
        /// </summary>
        [ExcelColumnName("编码")] public string? Code { get; set; }
        [ExcelColumnName("名称")] public string? Name { get; set; }
        [ExcelColumnName("类别编码")] public string? CategoryCode { get; set; }
        [ExcelColumnName("库存")] public int Stock { get; set; }
    }

    public async Task<ImportResult> DownloadImportTemplateAsync()
    {
        using var stream = new MemoryStream();
        await stream.SaveAsAsync(new[] { new ImportRow { Code = "M900", Name = "示例物料", CategoryCode = "RAW", Stock = 10 } });
        // On success the template bytes go in FileByte and the download file name goes in
        // ResultsTips.
        return new ImportResult { IsSuccessful = true, FileByte = stream.ToArray(), ResultsTips = "物料导入模板.xlsx" };
    }

    public async Task<ImportResult> ImportByFileKeyAsync(ExcelImportDto input)
    {
        // TrimEnd keeps the path from doubling its slash, and the key is escaped. For example, a
        // gateway URL ending in / with key a b gives .../api/media-service/file/a%20b.
        var url = $"{appOptions.Value.GatewayUrl.TrimEnd('/')}/api/media-service/file/{Uri.EscapeDataString(input.Key)}";
        // GetByteArrayAsync throws HttpRequestException on a non-success status; that error passes
        // through without the friendly wrapper below.
        var bytes = await httpClientFactory.CreateClient().GetByteArrayAsync(url);

        List<ImportRow> rows;
        try
        {
            // Any failure to read the workbook turns into one user-facing message, with the
            // original kept as the inner exception.
            rows = new MemoryStream(bytes).Query<ImportRow>(excelType: ExcelType.XLSX).ToList();
        }
        catch (Exception ex)
        {
            throw new UserFriendlyException("无法读取该文件，请使用导入模板填写后再上传", innerException: ex);
        }

        lock (store.Sync)
        {
            var errors = new List<object>();
            // The set starts with existing codes and is case-insensitive. Adding each row's code
            // catches clashes with the store and with earlier rows in the file; for example, rows
            // m1 then M1 flag the second.
            var codes = store.Items.Select(x => x.Code).ToHashSet(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < rows.Count; i++)
            {
                var problems = new List<string>();
                if (string.IsNullOrWhiteSpace(rows[i].Code)) problems.Add("编码不能为空");
                else if (!codes.Add(rows[i].Code!)) problems.Add($"编码 {rows[i].Code} 已存在");
                if (string.IsNullOrWhiteSpace(rows[i].Name)) problems.Add("名称不能为空");
                if (problems.Count > 0)
                {
                    // i + 2 turns the zero-based row index into the sheet's line number below the
                    // header, so the first data row reports 2.
                    errors.Add(new { 行号 = i + 2, 编码 = rows[i].Code, 名称 = rows[i].Name, 错误原因 = string.Join("；", problems) });
                }
            }

            // Nothing is imported while any row is wrong; the error workbook lists those rows.
            if (errors.Count > 0)
            {
                using var errorStream = new MemoryStream();
                errorStream.SaveAs(errors);
                return new ImportResult { IsSuccessful = false, FileByte = errorStream.ToArray(), ResultsTips = $"有 {errors.Count} 行数据有误，未导入任何数据，请下载错误文件查看。" };
            }

            foreach (var row in rows)
            {
                // An empty or unknown category code finds no match and yields the default tuple,
                // so both CategoryCode and CategoryName stay null.
                var category = ItemStore.Categories.FirstOrDefault(c => c.Code == row.CategoryCode);
                store.Items.Add(new ItemDto
                {
                    Id = Guid.NewGuid(), Code = row.Code!, Name = row.Name!, CategoryCode = category.Code, CategoryName = category.Name,
                    IsEnabled = true, Stock = row.Stock
                });
            }

            // The whole batch goes in at once, so the count equals the number of rows read.
            return new ImportResult { IsSuccessful = true, ResultsTips = $"已导入 {rows.Count} 条物料。" };
        }
    }
}
