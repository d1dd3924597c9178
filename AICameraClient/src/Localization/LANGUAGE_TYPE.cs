/*
 * Language choices, with NONE as 0 and the rest numbered from 1 in declaration order, so inserting
 * or reordering entries changes their numeric values.
 */
namespace AICameraClient.Localization
{
    public enum LANGUAGE_TYPE
    {
        NONE = 0,
        ARABIC,
        CHINESE,
        TAIWANESE,
        CZECH,
        DUTCH,
        ENGLISH,
        FRENCH,
        GERMAN,
        HUNGARIAN,
        ITALIAN,
        JAPANESE,
        KOREAN,
        NORWEGIAN,
        POLISH,
        PORTUGUESE,
        RUSSIAN,
        SPANISH,
        SWEDISH,
        THAI,
        TURKISH,
        VIETNAMESE,
    }
}
