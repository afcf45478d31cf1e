// Stand-in for the DynamicDataDisplay chart library (not served by any registry): members the program calls only, no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// Chart data source over a real <see cref="ObservableCollection{T}"/> with an X/Y mapping.
    /// Used by CurrentElementsModelPCU (Value1..5, AppendAsync, Collection) and HourArchModelPCU
    /// (Value1..5, AppendMany, Collection); the views call SetXYMapping.
    /// </summary>
    public class ObservableDataSource<T> : IPointDataSource
    {
        private readonly ObservableCollection<T> collection = new ObservableCollection<T>();
        private Func<T, Point> xyMapping;

        /// <summary>The items; the models remove from and count it directly.</summary>
        public ObservableCollection<T> Collection
        {
            get { return collection; }
        }

        /// <summary>
        /// Appends <paramref name="item"/> on the thread of <paramref name="dispatcher"/>.
        /// Synchronous despite the name (Dispatcher.Invoke, as the D3 original): on the
        /// dispatcher's own thread the item is added inline (Send priority), from a worker thread
        /// the call waits until the dispatcher has added it. So Collection.Count is up to date on
        /// return, which CurrentElementsModelPCU relies on when it trims the chart after appending.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            if (dispatcher == null)
                throw new ArgumentNullException(nameof(dispatcher));
            dispatcher.Invoke(new Action(() => collection.Add(item)));
        }

        /// <summary>Appends every item, in order.</summary>
        public void AppendMany(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            foreach (T item in items)
                collection.Add(item);
        }

        /// <summary>Stores the mapping from an item to its chart point (applied by <see cref="GetPoints"/>).</summary>
        public void SetXYMapping(Func<T, Point> mapping)
        {
            if (mapping == null)
                throw new ArgumentNullException(nameof(mapping));
            xyMapping = mapping;
        }

        /// <summary>
        /// The items mapped by the stored X/Y mapping. Items that are already <see cref="Point"/>s
        /// need no mapping; for any other T without a mapping this throws, as D3 cannot place them.
        /// </summary>
        public IEnumerable<Point> GetPoints()
        {
            Func<T, Point> mapping = xyMapping;
            if (mapping == null)
            {
                if (typeof(T) != typeof(Point))
                    throw new InvalidOperationException("SetXYMapping was not called for ObservableDataSource<" + typeof(T).Name + ">.");
                mapping = item => (Point)(object)item;
            }
            var points = new List<Point>(collection.Count);
            foreach (T item in collection)
                points.Add(mapping(item));
            return points;
        }
    }
}
