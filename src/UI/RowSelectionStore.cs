using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Application.Dtos;

namespace Oblalix.Web.UI;

/// <summary>
/// Tracks the user's cross-page selection by <typeparamref name="TKey"/>.
/// Holds both the ID set (for fast membership checks and bulk actions) and a
/// renderable item cache (so aggregate UI can show what's currently selected
/// even when those items aren't on the fetched page).
/// </summary>
public class RowSelectionStore<TItem, TKey>
    where TItem : class, IEntityDto<TKey>
{
    /// <summary>
    /// The id set and the item cache always hold the same keys. Every mutation updates both
    /// together.
    /// </summary>
    private readonly HashSet<TKey> _selectedIds = [];
    private readonly Dictionary<TKey, TItem> _selectedItems = [];

    public event Action? Changed;

    public int Count => _selectedIds.Count;

    public bool Any => _selectedIds.Count > 0;

    public IEnumerable<TKey> SelectedIds => _selectedIds;

    public IReadOnlyCollection<TItem> Items => _selectedItems.Values;

    /// <summary>
    /// Null keys are never stored, because the dictionary rejects null keys.
    /// </summary>
    public bool Contains(TKey id) => id is not null && _selectedIds.Contains(id);

    public bool Contains(TItem item) => item is not null && _selectedIds.Contains(item.Id);

    public void Add(TItem item)
    {
        // A duplicate is ignored and raises no Changed event.
        if (item is null || _selectedIds.Contains(item.Id))
        {
            return;
        }

        _selectedIds.Add(item.Id);
        _selectedItems[item.Id] = item;
        Changed?.Invoke();
    }

    public void Remove(TItem item)
    {
        if (item is null)
        {
            return;
        }
        Remove(item.Id);
    }

    public void Remove(TKey id)
    {
        if (id is null || !_selectedIds.Remove(id))
        {
            return;
        }
        _selectedItems.Remove(id);
        Changed?.Invoke();
    }

    public void AddRange(IEnumerable<TItem> items)
    {
        var any = false;
        foreach (var item in items)
        {
            if (item is null || !_selectedIds.Add(item.Id))
            {
                continue;
            }
            _selectedItems[item.Id] = item;
            any = true;
        }

        // Changed fires at most once per batch, and only if something was actually added.
        if (any)
        {
            Changed?.Invoke();
        }
    }

    public void RemoveRange(IEnumerable<TItem> items)
    {
        var any = false;
        foreach (var item in items)
        {
            if (item is null || !_selectedIds.Remove(item.Id))
            {
                continue;
            }
            _selectedItems.Remove(item.Id);
            any = true;
        }

        // Same rule as AddRange: at most one event, and only when a key was removed.
        if (any)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Aligns the selection with the visible page snapshot: on-page rows
    /// already checked are kept; unchecked on-page rows are removed. Off-page
    /// entries are left untouched.
    /// </summary>
    public void ReconcilePage(IEnumerable<TItem> pageItems, Func<TItem, bool> isSelected)
    {
        if (pageItems is null || isSelected is null)
        {
            return;
        }

        var any = false;
        foreach (var item in pageItems)
        {
            if (item is null)
            {
                continue;
            }

            if (isSelected(item))
            {
                // An already selected row keeps the item cached when it was first added. Its
                // snapshot is not refreshed from the new page.
                if (_selectedIds.Add(item.Id))
                {
                    _selectedItems[item.Id] = item;
                    any = true;
                }
            }
            else if (_selectedIds.Remove(item.Id))
            {
                _selectedItems.Remove(item.Id);
                any = true;
            }
        }

        if (any)
        {
            Changed?.Invoke();
        }
    }

    public void Reset()
    {
        // Resetting an empty selection raises no event.
        if (_selectedIds.Count == 0)
        {
            return;
        }

        _selectedIds.Clear();
        _selectedItems.Clear();
        Changed?.Invoke();
    }
}
