/*
 * Extension methods that let a suffixed section, such as a base section plus "_Mpdi", override
 * values read from the base section. Scalar and array-element lookups read the base section first
 * and then pass that result as the default to the suffixed section, so a suffixed entry wins when
 * it exists. List lookups try the suffixed section first with no default and only fall back to the
 * base section if that fails. GetModeSuffix turns an imaging mode, given either as an int or as a
 * name, into the suffix string these lookups append.
 */
using Alsaren.DataManager.Infrastructure;

namespace Alsaren.DataManager.Process
{
    public static class ImagePPEx
    {
        /// <summary>
        /// Example: section "X", suffix "_Mpdi", tag "T", def 5. If X has T=3, the first read gives
        /// 3; then "X_Mpdi" is read with default 3 and returns 7 if it holds T=7, else 3.
        /// </summary>
        public static int GetValue(this ImagePP imagepp, string section, string sectionSuffix, string tag, int def)
        {
            int data = imagepp.GetValue(section, tag, def);
            // A null or empty suffix skips the second read, so the result is just the base-section
            // lookup.
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetValue(section + sectionSuffix, tag, data);
            }
            return data;
        }

        public static string GetValue(this ImagePP imagepp, string section, string sectionSuffix, string tag, string def)
        {
            string data = imagepp.GetValue(section, tag, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetValue(section + sectionSuffix, tag, data);
            }
            return data;
        }

        public static bool GetValue(this ImagePP imagepp, string section, string sectionSuffix, string tag, bool def)
        {
            bool data = imagepp.GetValue(section, tag, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetValue(section + sectionSuffix, tag, data);
            }
            return data;
        }

        public static double GetValue(this ImagePP imagepp, string section, string sectionSuffix, string tag, double def)
        {
            double data = imagepp.GetValue(section, tag, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetValue(section + sectionSuffix, tag, data);
            }
            return data;
        }

        public static bool GetParameter(this ImagePP imagepp, string section, string sectionSuffix, string tag, System.Collections.Generic.IList<double> output,
            System.Collections.Generic.IList<double> def)
        {
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                // The null default keeps a miss from filling output with defaults. In the native
                // implementations output is cleared again by the fallback lookup below, so no
                // partial data survives.
                if (imagepp.GetParameter(section + sectionSuffix, tag, output, null))
                {
                    return true;
                }
            }
            // Reached on a null or empty suffix or a suffixed miss; the bool result then reflects
            // only the base section.
            return imagepp.GetParameter(section, tag, output, def);
        }

        public static bool GetParameter(this ImagePP imagepp, string section, string sectionSuffix, string tag, System.Collections.Generic.IList<int> output,
            System.Collections.Generic.IList<int> def)
        {
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                if (imagepp.GetParameter(section + sectionSuffix, tag, output, null))
                {
                    return true;
                }
            }
            return imagepp.GetParameter(section, tag, output, def);
        }

        public static bool GetParameter(this ImagePP imagepp, string section, string sectionSuffix, string tag, System.Collections.Generic.IList<string> output,
            System.Collections.Generic.IList<string> def)
        {
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                if (imagepp.GetParameter(section + sectionSuffix, tag, output, null))
                {
                    return true;
                }
            }
            return imagepp.GetParameter(section, tag, output, def);
        }

        /// <summary>
        /// Same two-step override as GetValue, applied to the element at pos: the base-section
        /// element becomes the default for the suffixed-section read.
        /// </summary>
        public static int GetParamInArray(this ImagePP imagepp, string section, string sectionSuffix, string tag, int pos, int def)
        {
            int data = imagepp.GetParamInArray(section, tag, pos, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetParamInArray(section + sectionSuffix, tag, pos, data);
            }
            return data;
        }

        public static bool GetParamInArray(this ImagePP imagepp, string section, string sectionSuffix, string tag, int pos, bool def)
        {
            bool data = imagepp.GetParamInArray(section, tag, pos, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetParamInArray(section + sectionSuffix, tag, pos, data);
            }
            return data;
        }

        public static double GetParamInArray(this ImagePP imagepp, string section, string sectionSuffix, string tag, int pos, double def)
        {
            double data = imagepp.GetParamInArray(section, tag, pos, def);
            if (!string.IsNullOrEmpty(sectionSuffix))
            {
                data = imagepp.GetParamInArray(section + sectionSuffix, tag, pos, data);
            }
            return data;
        }

        /// <summary>
        /// Both MPDIFIM and TOTALPDIFIM map to "_Mpdi", the same suffix the string overload gives
        /// for "Mpdi". Any other value gives an empty suffix, which makes the extension lookups
        /// read only the base section.
        /// </summary>
        public static string GetModeSuffix(int fimMode)
        {
            string modeSuffix;
            switch (fimMode)
            {
                case (int)ActionConstants.UIType.MPDIFIM:
                case (int)ActionConstants.UIType.TOTALPDIFIM:
                    modeSuffix = "_Mpdi";
                    break;
                case (int)ActionConstants.UIType.MCFIFIM:
                    modeSuffix = "_Mcfi";
                    break;
                default:
                    modeSuffix = string.Empty;
                    break;
            }
            return modeSuffix;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "cbi" falls to the default branch. "Mpdi" and
        /// "Npdi" share "_Mpdi".
        /// </summary>
        public static string GetModeSuffix(string modeName, string flowName = null)
        {
            string modeSuffix;
            switch (modeName)
            {
                case "CBI":
                    modeSuffix = "_CBI";
                    break;
                case "CBISync":
                    modeSuffix = "_CBISync";
                    break;
                case "UltrafastCBI":
                    modeSuffix = "_FastCBI";
                    break;
                case "UltrafastCBISync":
                    modeSuffix = "_FastCBISync";
                    break;
                case "UrmCBI":
                    modeSuffix = "_UrmCBI";
                    break;
                case "UrmCBISync":
                    modeSuffix = "_UrmCBISync";
                    break;
                case "Mpdi":
                case "Npdi":
                    modeSuffix = "_Mpdi";
                    break;
                case "Mcfi":
                    modeSuffix = "_Mcfi";
                    break;
                default:
                    // Only unmatched mode names reach this check. A flowName equal to N.CFI gives
                    // "_Flow", and anything else, including null, gives an empty suffix.
                    if (flowName == N.CFI)
                    {
                        modeSuffix = "_Flow";
                    }
                    else
                    {
                        modeSuffix = string.Empty;
                    }
                    break;
            }
            return modeSuffix;
        }
    }
}
