using System.Collections.ObjectModel;

namespace COMMON.Utilites
{
    public static class CollectionUtilites
    {
        /// <summary>
        /// Moves the item step places (-1 up, 1 down) in the list; at either end it stays.
        /// </summary>
        public static void MoveItem<T>(this ObservableCollection<T> list, T item, int step)
        {
            int index = list.IndexOf(item);
            int target = index + step;
            if (index >= 0 && target >= 0 && target < list.Count) list.Move(index, target);
        }
    }
}
