/*
 * Keeps the current breadcrumb trail and raises OnChange after every Set or Clear so listeners can
 * redraw.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvtaVex.Shared.Services
{
    public class BreadcrumbService
    {
        public record BreadcrumbItem(string Label, string Url = null);
        private List<BreadcrumbItem> _items = new();
        public IReadOnlyList<BreadcrumbItem> Items => _items;
        public event System.Action OnChange;

        public void Set(params BreadcrumbItem[] items)
        {
            // ToList copies the array, so later edits to the caller's array leave the trail
            // unchanged.
            _items = items.ToList();
            OnChange?.Invoke();
        }

        public void Clear()
        {
            _items = new();
            OnChange?.Invoke();
        }
    }
}
