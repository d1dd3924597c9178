/*
 * Builds a display label for a BehaviorKind by looking up a feature text id and, for on/off kinds,
 * a second On or Off text id through the Language singleton, then joining the two with a space.
 * Labels that resolve are cached per kind. An empty string is returned for kinds outside the
 * switch, and also when a lookup yields an empty text or "NO TEXT" in any letter case.
 */
using System.Collections.Generic;
using AICameraClient.Model;
using AICameraClient.Localization;

namespace AICameraClient.ContextualAction
{
    public static class AuxLanguage
    {
        /// <summary>
        /// Example: HeaterOn resolves IDS_CMS_HEATER and IDS_CMS_ON and returns the two texts
        /// joined by one space; a later call for HeaterOn is served from the cache.
        /// </summary>
        public static string GetMultiLangText(this BehaviorKind kind)
        {
            if (m_multiLangCache.ContainsKey(kind))
            {
                return m_multiLangCache[kind];
            }

            var langFirst = string.Empty;
            var langSecond = string.Empty;
            switch (kind)
            {
                case BehaviorKind.HeaterOn:
                    langFirst = "IDS_CMS_HEATER";
                    langSecond = "IDS_CMS_ON";
                    break;
                case BehaviorKind.HeaterOff:
                    langFirst = "IDS_CMS_HEATER";
                    langSecond = "IDS_CMS_OFF";
                    break;
                case BehaviorKind.WiperOn:
                    langFirst = "IDS_CMS_WIPER";
                    break;
                case BehaviorKind.SpinningDryOn:
                    langFirst = "IDS_CMS_SPINNING_DRY";
                    break;
                case BehaviorKind.AutoTrackingOn:
                    langFirst = "IDS_CMS_AUTOTRACKING";
                    langSecond = "IDS_CMS_ON";
                    break;
                case BehaviorKind.AutoTrackingOff:
                    langFirst = "IDS_CMS_AUTOTRACKING";
                    langSecond = "IDS_CMS_OFF";
                    break;
                case BehaviorKind.SimpleFocus:
                    langFirst = "IDS_CMS_AUTO_FOCUS";
                    break;
                case BehaviorKind.MetadataShareOn:
                    langFirst = "IDS_CMS_META_SHARE";
                    langSecond = "IDS_CMS_ON";
                    break;
                case BehaviorKind.MetadataShareOff:
                    langFirst = "IDS_CMS_META_SHARE";
                    langSecond = "IDS_CMS_OFF";
                    break;
                case BehaviorKind.TemperatureOverlayOn:
                    langFirst = "IDS_CMS_BODY_TEMPERATURE_DETECTION";
                    langSecond = "IDS_CMS_ON";
                    break;
                case BehaviorKind.TemperatureOverlayOff:
                    langFirst = "IDS_CMS_BODY_TEMPERATURE_DETECTION";
                    langSecond = "IDS_CMS_OFF";
                    break;
            }

            // Kinds with no case in the switch leave langFirst empty and get an empty label.
            if (langFirst == string.Empty)
            {
                return string.Empty;
            }

            var lang = Language.GetInstance().GetText(langFirst);
            if (lang == null)
            {
                lang = "";
            }

            // An unresolved feature text yields an empty label rather than a partial one.
            if (!CheckFoundLang(lang))
            {
                return string.Empty;
            }

            string resultString;
            if (langSecond != string.Empty)
            {
                var appendLang = Language.GetInstance().GetText(langSecond);
                // A missing On/Off text also gives an empty label, which is not cached.
                if (appendLang == null || !CheckFoundLang(appendLang))
                {
                    return string.Empty;
                }
                resultString = lang + " " + appendLang;
            }
            else
            {
                resultString = lang ?? "";
            }

            // Only labels that resolved are stored, and nothing here clears the cache, so each
            // kind keeps the first text it resolved to.
            m_multiLangCache[kind] = resultString;
            return resultString;
        }

        /// <summary>
        /// Treats an empty text or "NO TEXT", compared after upper-casing, as a missing
        /// translation.
        /// </summary>
        private static bool CheckFoundLang(string translatedLang)
        {
            if (translatedLang == string.Empty || translatedLang.ToUpper() == "NO TEXT")
            {
                return false;
            }

            return true;
        }

        private static Dictionary<BehaviorKind, string> m_multiLangCache = new Dictionary<BehaviorKind, string>(16);
    }
}
