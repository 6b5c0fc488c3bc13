// Stand-in for Caliburn.Micro 1.x: BindableCollection<T>, a list whose changes reach its bound
// views on the UI thread, so worker threads may fill it.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Caliburn.Micro
{
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void InsertItem(int index, T item)
        {
            Execute.OnUIThread(() => base.InsertItem(index, item));
        }

        protected override void SetItem(int index, T item)
        {
            Execute.OnUIThread(() => base.SetItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            Execute.OnUIThread(() => base.RemoveItem(index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            Execute.OnUIThread(() => base.ClearItems());
        }
    }
}
