// Stand-in for EnhancedUI.SmallList of the EnhancedScroller asset: a plain list.
using System.Collections.Generic;

namespace EnhancedUI
{
    public class SmallList<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Insert(T item, int index)
        {
            items.Insert(index, item);
        }

        public void Clear()
        {
            items.Clear();
        }
    }
}
