using System.Collections.ObjectModel;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// The rows of a <see cref="PropertyStack"/>; a row added is owned by the stack, a row
    /// removed by none. Each change raises one collection event.
    /// </summary>
    public class PropertyRowCollection : ObservableCollection<PropertyRow>
    {
        private readonly PropertyStack _owner;

        public PropertyRowCollection(PropertyStack owner)
        {
            _owner = owner;
        }

        protected override void InsertItem(int index, PropertyRow item)
        {
            base.InsertItem(index, item);
            item.Owner = _owner;
        }

        protected override void SetItem(int index, PropertyRow item)
        {
            this[index].Owner = null;
            base.SetItem(index, item);
            item.Owner = _owner;
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var row in this)
            {
                row.Owner = null;
            }
            base.ClearItems();
        }
    }
}
