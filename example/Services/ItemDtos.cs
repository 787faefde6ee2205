/*
 * Defines the item read model and the create/update, batch-category and list-query inputs.
 * CreateUpdateItemDto carries the data-annotation rules that ItemAppService.Validate enforces. Its
 * From method copies a stored item into a form model for editing.
 */
using System.ComponentModel.DataAnnotations;
using Oblalix.Web.Foundation;
using Volo.Abp.Application.Dtos;

namespace Oblalix.Web.UI.Example.Services;

/// <summary>
/// 物料
/// </summary>
public class ItemDto : IEntityDto<Guid>
{
    public Guid Id { get; set; }
    /// <summary>
    /// Code and Name start empty rather than null, so string searches over them do not meet null.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? CategoryCode { get; set; }
    public string? CategoryName { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// Nullable, so an item can leave the hazard flag unset as well as true or false.
    /// </summary>
    public bool? IsHazardous { get; set; }
    public int Stock { get; set; }
    public List<UploadFileInfo>? Images { get; set; }
    public List<UploadFileInfo>? Attachments { get; set; }
    public string? Avatar { get; set; }

    /// <summary>
    /// 锁定的物料不能删除，也不能勾选
    /// </summary>
    public bool IsLocked { get; set; }
}

public class CreateUpdateItemDto
{
    /// <summary>
    /// {0} takes the Display name and {1} the length, so a 21-character code fails with 编码最多 20
    /// 个字符.
    /// </summary>
    [Required(ErrorMessage = "{0}不能为空")]
    [Display(Name = "编码")]
    [StringLength(20, ErrorMessage = "{0}最多 {1} 个字符")]
    public string? Code { get; set; }

    [Required(ErrorMessage = "{0}不能为空")]
    [Display(Name = "名称")]
    public string? Name { get; set; }

    [Display(Name = "类别编码")]
    public string? CategoryCode { get; set; }

    [Display(Name = "类别名称")]
    public string? CategoryName { get; set; }

    [Display(Name = "启用")]
    public bool? IsEnabled { get; set; } = true;

    [Display(Name = "危险品")]
    public bool? IsHazardous { get; set; }

    [Display(Name = "库存")]
    [Range(0, 100000, ErrorMessage = "{0}必须在 {1} 到 {2} 之间")]
    public int Stock { get; set; }

    public List<UploadFileInfo>? Images { get; set; }
    public List<UploadFileInfo>? Attachments { get; set; }
    public string? Avatar { get; set; }

    /// <summary>
    /// Images and Attachments are the item's own list instances, not copies, so changing them in
    /// place in the form also changes the stored item.
    /// </summary>
    public static CreateUpdateItemDto From(ItemDto item) => new()
    {
        Code = item.Code,
        Name = item.Name,
        CategoryCode = item.CategoryCode,
        CategoryName = item.CategoryName,
        IsEnabled = item.IsEnabled,
        IsHazardous = item.IsHazardous,
        Stock = item.Stock,
        Images = item.Images,
        Attachments = item.Attachments,
        Avatar = item.Avatar
    };
}

/// <summary>
/// 批量设置类别
/// </summary>
public class BatchCategoryInput
{
    /// <summary>
    /// Only the code is required; the name travels alongside it without its own check.
    /// </summary>
    [Required]
    [Display(Name = "类别")]
    public string? CategoryCode { get; set; }

    public string? CategoryName { get; set; }
}

public class ItemListInput
{
    public int SkipCount { get; set; }
    /// <summary>
    /// The default page size is 10 rows.
    /// </summary>
    public int MaxResultCount { get; set; } = 10;
    public string? Sorting { get; set; }
    public string? Filter { get; set; }
    public string? Keyword { get; set; }
}
