/*
 * Non-generic comparer contract for list views that also carries the property name to sort by and
 * the sort direction.
 */
using AICameraClient.Model;
using System.Collections;

namespace AICameraClient.Helper
{
    public interface IListViewCustomComparer : IComparer
    {
        string SortBy { get; set; }
        PluginListSortDirection SortDirection { get; set; }
    }
}
