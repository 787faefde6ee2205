/*
 * Serves list, detail, create, update, delete and batch-category calls for items held in the
 * singleton ItemStore. Every method takes the store's Sync lock before reading or changing Items,
 * because this scoped service runs in many circuits at once over one List. Writes run
 * data-annotation checks outside the lock, then check code uniqueness and copy the fields through
 * Apply inside it. Missing rows and refusals surface as UserFriendlyException or
 * BusinessException, and SyncAsync always throws.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Dynamic.Core;
using Oblalix.Web.Foundation;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Validation;

namespace Oblalix.Web.UI.Example.Services;

/// <summary>
/// Adds the item-specific reads and writes to the single and batch delete calls from
/// IOneAppService.
/// </summary>
public interface IItemAppService : IOneAppService<Guid>
{
    Task<PagedResultDto<ItemDto>> GetListAsync(ItemListInput input);
    Task<ItemDto> GetAsync(Guid id);
    Task<ItemDto> CreateAsync(CreateUpdateItemDto input);
    Task<ItemDto> UpdateAsync(Guid id, CreateUpdateItemDto input);
    Task<int> SetCategoryAsync(IEnumerable<Guid> ids, BatchCategoryInput input);
    Task<List<OptionDto>> GetCategoryOptionsAsync();
    Task SyncAsync();
}

/// <summary>
/// The example's in-memory rows, shared by every circuit.
/// </summary>
public class ItemStore
{
    /// <summary>
    /// The seed picks a category with i % 4, so row 4 gets RAW, row 1 PART and row 3 CHEM.
    /// </summary>
    public static readonly (string Code, string Name)[] Categories =
        [("RAW", "原材料"), ("PART", "零部件"), ("PKG", "包装材料"), ("CHEM", "化学品")];

    /// <summary>
    /// Lock object shared by ItemAppService and ItemImportAppService; List&lt;T&gt; gives no safety
    /// under concurrent writes.
    /// </summary>
    public object Sync { get; } = new();

    /// <summary>
    /// The seed makes 25 rows with new Ids on each start. For example, i = 6 gives M006, PKG (6 % 4
    /// = 2), enabled, not hazardous, stock 42 (6 * 7 % 50) and locked (6 % 6 = 0). Rows 5, 10, 15,
    /// 20 and 25 are disabled, every CHEM row is hazardous, and rows 6, 12, 18 and 24 are locked.
    /// </summary>
    public List<ItemDto> Items { get; } = Enumerable.Range(1, 25).Select(i => new ItemDto
    {
        Id = Guid.NewGuid(),
        Code = $"M{i:000}",
        Name = $"物料{i:00}",
        CategoryCode = Categories[i % 4].Code,
        CategoryName = Categories[i % 4].Name,
        IsEnabled = i % 5 != 0,
        IsHazardous = i % 4 == 3,
        Stock = i * 7 % 50,
        IsLocked = i % 6 == 0
    }).ToList();
}

public class ItemAppService(ItemStore store) : IItemAppService
{
    public Task<PagedResultDto<ItemDto>> GetListAsync(ItemListInput input)
    {
        lock (store.Sync)
        {
            var query = store.Items.AsQueryable();
            if (!string.IsNullOrWhiteSpace(input.Keyword))
            {
                // string.Contains is ordinal and case-sensitive here, so keyword m001 does not
                // find M001.
                query = query.Where(x => x.Code.Contains(input.Keyword) || x.Name.Contains(input.Keyword));
            }

            if (!string.IsNullOrWhiteSpace(input.Filter))
            {
                // Filter and Sorting are Dynamic LINQ text over ItemDto properties, parsed by
                // System.Linq.Dynamic.Core; text it cannot parse throws from the parser.
                query = query.Where(input.Filter);
            }

            query = string.IsNullOrWhiteSpace(input.Sorting) ? query.OrderBy(x => x.Code) : query.OrderBy(input.Sorting);
            // The count is taken after filtering but before paging. For example, SkipCount 20 and
            // MaxResultCount 10 over 25 rows return total 25 and 5 items.
            var total = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            // The list holds the stored ItemDto instances themselves, so a caller that edits a
            // returned row changes the store without calling UpdateAsync.
            return Task.FromResult(new PagedResultDto<ItemDto>(total, items));
        }
    }

    public Task<ItemDto> GetAsync(Guid id)
    {
        lock (store.Sync)
        {
            return Task.FromResult(Find(id));
        }
    }

    public Task<ItemDto> CreateAsync(CreateUpdateItemDto input)
    {
        // Validation runs before the lock, so bad input throws without holding up other circuits.
        Validate(input);
        lock (store.Sync)
        {
            // The Id is set before Apply so the uniqueness check can tell this row from others.
            var item = new ItemDto { Id = Guid.NewGuid() };
            Apply(item, input);
            store.Items.Add(item);
            return Task.FromResult(item);
        }
    }

    public Task<ItemDto> UpdateAsync(Guid id, CreateUpdateItemDto input)
    {
        Validate(input);
        lock (store.Sync)
        {
            var item = Find(id);
            Apply(item, input);
            return Task.FromResult(item);
        }
    }

    public Task DeleteAsync(Guid id)
    {
        lock (store.Sync)
        {
            var item = Find(id);
            // A locked row makes a single delete throw, while DeleteManyAsync skips locked rows
            // without an error.
            if (item.IsLocked)
            {
                throw new BusinessException("Example:ItemLocked", $"物料 {item.Code} 已锁定，不能删除");
            }

            store.Items.Remove(item);
        }

        return Task.CompletedTask;
    }

    public Task<int> DeleteManyAsync(IEnumerable<Guid> ids)
    {
        lock (store.Sync)
        {
            var set = ids.ToHashSet();
            // Unknown ids, duplicate ids and locked rows are passed over, and the result counts
            // only the rows removed. For example, the ids of M006 and M007 remove only M007 and
            // return 1.
            return Task.FromResult(store.Items.RemoveAll(x => set.Contains(x.Id) && !x.IsLocked));
        }
    }

    public Task<int> SetCategoryAsync(IEnumerable<Guid> ids, BatchCategoryInput input)
    {
        lock (store.Sync)
        {
            var set = ids.ToHashSet();
            var items = store.Items.Where(x => set.Contains(x.Id)).ToList();
            // Code and name are copied as given; the result is the number of matched rows,
            // counting each id once.
            items.ForEach(x => (x.CategoryCode, x.CategoryName) = (input.CategoryCode, input.CategoryName));
            return Task.FromResult(items.Count);
        }
    }

    public Task<List<OptionDto>> GetCategoryOptionsAsync() =>
        Task.FromResult(ItemStore.Categories.Select(c => new OptionDto { Value = c.Code, Name = c.Name }).ToList());

    /// <summary>
    /// Always throws, so every caller gets this user-facing message.
    /// </summary>
    public Task SyncAsync() => throw new UserFriendlyException("外部系统未连接，无法同步");

    /// <summary>
    /// Callers hold the lock; an id that is not found throws a user-friendly error instead of
    /// returning null.
    /// </summary>
    private ItemDto Find(Guid id) =>
        store.Items.FirstOrDefault(x => x.Id == id) ?? throw new UserFriendlyException("物料不存在或已被删除");

    /// <summary>
    /// Validates the input as an ABP application service does.
    /// </summary>
    private static void Validate(CreateUpdateItemDto input)
    {
        var errors = new List<ValidationResult>();
        // validateAllProperties: true makes StringLength and Range count too; without it only
        // Required attributes would be checked.
        if (!Validator.TryValidateObject(input, new ValidationContext(input), errors, validateAllProperties: true))
        {
            throw new AbpValidationException("输入无效", errors);
        }
    }

    /// <summary>
    /// Refuses a code that another item holds, then copies the input.
    /// </summary>
    private void Apply(ItemDto item, CreateUpdateItemDto input)
    {
        // Case-insensitive, so m001 clashes with M001. Skipping the item's own Id lets an update
        // keep its own code.
        if (store.Items.Any(x => x.Id != item.Id && string.Equals(x.Code, input.Code, StringComparison.OrdinalIgnoreCase)))
        {
            throw new UserFriendlyException($"编码 {input.Code} 已存在");
        }

        // The ! relies on Validate having rejected a null Code or Name.
        item.Code = input.Code!;
        item.Name = input.Name!;
        item.CategoryCode = input.CategoryCode;
        item.CategoryName = input.CategoryName;
        // A null IsEnabled is stored as disabled.
        item.IsEnabled = input.IsEnabled ?? false;
        item.IsHazardous = input.IsHazardous;
        item.Stock = input.Stock;
        // The lists are the input's own instances and are not copied.
        item.Images = input.Images;
        item.Attachments = input.Attachments;
        item.Avatar = input.Avatar;
    }
}
