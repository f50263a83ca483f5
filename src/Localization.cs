/*
 * Maps a language code, plus a country code for Portuguese and Chinese, to a locale name. It then
 * loads that locale's node from an XML translation table embedded in the assembly.
 * GetTranslationFromKey looks up strings under that node and falls back to the key itself, so
 * Initialize must run first to get real translations. The shared Instance holds the loaded node,
 * while Language, Country and Initialized are static and also read by IsRTL and SetRTLMode to
 * mirror windows for Arabic and Hebrew.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace HPWPD.Utils
{
    internal class Localization
    {
        /// <summary>
        /// Becomes true only after the resource has loaded in SetTranslationNode, and stays false
        /// if loading throws.
        /// </summary>
        public static bool Initialized = false;
        public static string Language;
        public static string Country;

        /// <summary>
        /// The single shared instance, which loads nothing until Initialize is called.
        /// </summary>
        public static Localization Instance = new Localization();

        /// <summary>
        /// Null until Initialize runs. Until then GetTranslationFromKey fails internally and
        /// returns the key.
        /// </summary>
        private XmlNode transNode;

        public void Initialize(string lang = "", string country = "")
        {
            // The switch compares lower-cased values, so "PT" with "BR" selects pt-BR just as "pt"
            // with "br" does.
            Language = lang.ToLower();
            Country = country.ToLower();
            string locale = String.Empty;
            // Only a bare language code is matched. A code such as "en-us" or any unlisted
            // language falls to the en-US default.
            switch (Language)
            {
                case "ar":
                    {
                        locale = "ar-SA";
                        break;
                    }
                case "bg":
                    {
                        locale = "bg-BG";
                        break;
                    }
                // Catalan, Galician and Basque all share the Spanish table.
                case "es":
                case "ca":
                case "gl":
                case "eu":
                    {
                        locale = "es-ES";
                        break;
                    }
                case "pt":
                    {
                        // Only Brazil gets pt-BR; any other or empty country gives pt-PT.
                        if (Country == "br")
                        {
                            locale = "pt-BR";
                        }
                        else
                        {
                            locale = "pt-PT";
                        }
                        break;
                    }
                case "cs":
                    {
                        locale = "cs-CZ";
                        break;
                    }
                case "da":
                    {
                        locale = "da-DK";
                        break;
                    }
                case "et":
                    {
                        locale = "et-EE";
                        break;
                    }
                case "nl":
                    {
                        locale = "nl-NL";
                        break;
                    }
                case "fi":
                    {
                        locale = "fi-FI";
                        break;
                    }
                case "fr":
                    {
                        locale = "fr-FR";
                        break;
                    }
                case "de":
                    {
                        locale = "de-DE";
                        break;
                    }
                case "el":
                    {
                        locale = "el-GR";
                        break;
                    }
                case "he":
                    {
                        locale = "he-IL";
                        break;
                    }
                case "hr":
                    {
                        locale = "hr-HR";
                        break;
                    }
                case "hu":
                    {
                        locale = "hu-HU";
                        break;
                    }
                case "it":
                    {
                        locale = "it-IT";
                        break;
                    }
                case "ja":
                    {
                        locale = "ja-JP";
                        break;
                    }
                case "ko":
                    {
                        locale = "ko-KR";
                        break;
                    }
                case "lt":
                    {
                        locale = "lt-LT";
                        break;
                    }
                case "lv":
                    {
                        locale = "lv-LV";
                        break;
                    }
                // All three Norwegian codes use the nb-NO table.
                case "nb":
                case "no":
                case "nn":
                    {
                        locale = "nb-NO";
                        break;
                    }
                case "pl":
                    {
                        locale = "pl-PL";
                        break;
                    }
                case "ro":
                    {
                        locale = "ro-RO";
                        break;
                    }
                case "ru":
                    {
                        locale = "ru-RU";
                        break;
                    }
                case "sk":
                    {
                        locale = "sk-SK";
                        break;
                    }
                case "sl":
                    {
                        locale = "sl-SI";
                        break;
                    }
                case "sr":
                    {
                        locale = "sr-BA";
                        break;
                    }
                case "zh":
                    {
                        // Hong Kong and Taiwan get their own tables; every other country,
                        // including an empty one, gets zh-CN.
                        switch (Country)
                        {
                            case "hk":
                                locale = "zh-HK";
                                break;
                            case "tw":
                                locale = "zh-TW";
                                break;
                            default:
                                locale = "zh-CN";
                                break;
                        }
                        break;
                    }
                case "sv":
                    {
                        locale = "sv-SE";
                        break;
                    }
                case "th":
                    {
                        locale = "th-TH";
                        break;
                    }
                case "tr":
                    {
                        locale = "tr-TR";
                        break;
                    }
                case "uk":
                    {
                        locale = "uk-UA";
                        break;
                    }
                case "zz":
                    {
                        locale = "zz-ZZ"; //Test
                        break;
                    }
                default:
                    {
                        locale = "en-US";
                        break;
                    }

            }
            SetTranslationNode(locale);
        }
            
        public string GetTranslationFromKey(String key)
        {
            try
            {
                // The key is evaluated as an XPath expression relative to the locale node, so a
                // plain name selects a child element. An invalid expression throws and is caught
                // below.
                XmlNode node = transNode.SelectSingleNode(key);
                if (node == null)
                {
                    // A missing entry returns the key itself, so the caller shows the key rather
                    // than nothing.
                    return key;
                }
                return node.InnerText;
            }
            catch (Exception)
            {
                return key;
            }
        }

        private void SetTranslationNode(string locale)
        {
            // Nothing in this method catches exceptions, so a load failure propagates out of
            // Initialize and Initialized stays false.
            using (Stream stream = this.GetType().Assembly.GetManifestResourceStream("HPWPD.Resources.Strings.HPWPD_Trans.xml"))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(stream);
                // Looks for a child of the root named after the locale, e.g. an en-US element. If
                // the table lacks that locale, en-US is used instead.
                transNode = doc.DocumentElement.SelectSingleNode(locale);
                if (transNode == null)
                {
                    transNode = doc.DocumentElement.SelectSingleNode("en-US");
                }
                Initialized = true;
            }
        }

        public bool IsRTL()
        {
            // Depends only on the stored language code, so it returns false before Initialize has
            // set one.
            return Language == "ar" || Language == "he";
        }

        public void SetRTLMode(Form targetWin)
        {
            if (IsRTL())
            {
                // Layout is suspended so that both right-to-left settings take effect in one
                // layout pass.
                targetWin.SuspendLayout();
                targetWin.RightToLeft = RightToLeft.Yes;
                // RightToLeftLayout mirrors the form's own layout. RightToLeft alone only reverses
                // text and control alignment.
                targetWin.RightToLeftLayout = true;
                targetWin.ResumeLayout();
            }
        }


    }
}
