/*
 * Sort directions; the default value 0 is Ascending, not None.
 */
namespace AICameraClient.Model
{
    public enum PluginListSortDirection
    {
        Ascending,
        Descending,
        None
    }
}
