/*
 * An ObservableCollection subclass with two constructors, one empty and one filled from an
 * existing sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FentaVex.Mobile.Helpers
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
