// Stand-in for Volo.Abp.Ddd.Application.Contracts (not served here): the service marker and DTOs the library uses.
namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }
}

namespace Volo.Abp.Application.Dtos
{
    public interface IEntityDto<TKey>
    {
        TKey Id { get; set; }
    }

    public class PagedResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; } = [];

        public long TotalCount { get; set; }

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }
    }
}
