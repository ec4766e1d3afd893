// Stand-in for the AjaxMin package: the one helper of it that the web app calls.
namespace Microsoft.Ajax.Utilities
{
    using System.Collections.Generic;

    public static class AjaxMinExtensions
    {
        public static void CopyItemsTo<T>(this ICollection<T> fromCollection, ICollection<T> toCollection)
        {
            foreach (T item in fromCollection)
            {
                toCollection.Add(item);
            }
        }
    }
}
