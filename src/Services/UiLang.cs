/*
 * Keeps this plugin's language choice in one static field that is shared by every caller, reads it
 * from a per-user text file in Load and writes it back in Set. Until Load runs, the field stays
 * "auto". T resolves display strings from the Arabic or English table depending on the resolved
 * language, and ApplyRightToLeft uses the same resolution to mirror a form. IsArabic is recomputed
 * on every call, so with "auto" the result follows the culture in effect at that moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace GarroRen.Services
{
    /// <summary>
    /// UI language for this plugin only. A file in the user's local application data holds "en", "ar" or "auto".
    /// "auto" (the default) follows the current UI culture, falling back to English.
    /// </summary>
    public static class UiLang
    {
        /// <summary>
        /// Only Load and Set change this field, and both allow only "en", "ar" or "auto".
        /// </summary>
        private static string _code = "auto";

        /// <summary>Current setting: "en", "ar" or "auto".</summary>
        public static string Code { get { return _code; } }

        public static bool IsArabic { get { return Resolved() == "ar"; } }

        public static void Load()
        {
            try
            {
                var path = LanguageFilePath();
                if (File.Exists(path))
                {
                    // Trimming and lowercasing let file content such as " AR\r\n" match "ar". Any
                    // other content, a missing file or a read error leaves the current value
                    // unchanged.
                    var value = File.ReadAllText(path).Trim().ToLowerInvariant();
                    if (value == "en" || value == "ar" || value == "auto")
                    {
                        _code = value;
                    }
                }
            }
            catch
            {
                //Fall back to auto.
            }
        }

        public static void Set(string code)
        {
            // A null code becomes "auto", and so does an unknown code such as "fr", so the stored
            // value is always one of the three.
            code = (code ?? "auto").Trim().ToLowerInvariant();
            if (code != "en" && code != "ar" && code != "auto")
            {
                code = "auto";
            }
            // The field is set before the write, so the new language applies for this session even
            // if saving fails.
            _code = code;
            try
            {
                var folder = Path.GetDirectoryName(LanguageFilePath());
                if (!string.IsNullOrEmpty(folder))
                {
                    // This creates both folder levels when they are missing and does nothing when
                    // they already exist.
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllText(LanguageFilePath(), _code);
            }
            catch
            {
                //Best effort.
            }
        }

        /// <summary>
        /// Lookup order is the Arabic table when the resolved language is Arabic, then the English
        /// table, then the key itself. For example, "lic.close" in Arabic mode gives the Arabic
        /// text, and an unknown "x.y" returns "x.y". Keys are matched case-insensitively.
        /// </summary>
        public static string T(string key)
        {
            string value;
            if (IsArabic && Ar.TryGetValue(key, out value))
            {
                return value;
            }
            if (En.TryGetValue(key, out value))
            {
                return value;
            }
            return key;
        }

        /// <summary>Mirrors the layout of a WinForms window for Arabic.</summary>
        public static void ApplyRightToLeft(Form form)
        {
            if (form == null)
            {
                return;
            }
            // WinForms mirrors the layout only when RightToLeft is Yes, so both properties are set
            // together. Setting them to No in English mode also undoes mirroring that was applied
            // earlier to the same form.
            form.RightToLeft = IsArabic ? RightToLeft.Yes : RightToLeft.No;
            form.RightToLeftLayout = IsArabic;
        }

        private static string Resolved()
        {
            if (_code == "en" || _code == "ar")
            {
                return _code;
            }
            // Only the two-letter code is compared, so every Arabic regional culture, such as
            // ar-EG or ar-SA, resolves to "ar", and every other culture resolves to "en".
            return string.Equals(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, "ar", StringComparison.OrdinalIgnoreCase) ? "ar" : "en";
        }

        private static string LanguageFilePath()
        {
            // The path is per user. Set recomputes it for both the folder and the file write.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalreBex", "MultisheetBuilder", "ui-lang.txt");
        }

        /// <summary>
        /// Both tables hold the same key set. A key added only here still shows in English when
        /// Arabic is active, because T falls back to this table.
        /// </summary>
        private static readonly Dictionary<string, string> En = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["app.title"] = "Multisheet Builder - Combine DWG sheets",

            ["help.steps"] =
                "1) Add the DWG files you want to combine, then reorder them here (top = first).\r\n" +
                "2) Click Analyze to choose which Model/Layout from each file to include.",

            ["btn.add"] = "Add...",
            ["btn.delete"] = "Delete",
            ["btn.up"] = "Move up",
            ["btn.down"] = "Move down",

            ["lbl.gap"] = "Gap between drawings (units):",

            ["grp.insert"] = "Insert as",
            ["radio.xref"] = "Xref (reference – stays linked)",
            ["radio.merge"] = "Merge (copy into drawing – final)",

            ["chk.layouts"] = "Create one Layout per sheet",
            ["btn.advanced"] = "Advanced options...",
            ["chk.current"] = "Use current drawing (otherwise create new file)",

            ["btn.analyze"] = "Analyze",
            ["btn.build"] = "Build Multisheet file",
            ["btn.about"] = "About",

            ["lang.label"] = "Language",
            ["lang.auto"] = "Auto (system)",
            ["lang.en"] = "English",
            ["lang.ar"] = "العربية",

            ["dlg.add"] = "Add DWG files",

            ["lic.title"] = "Multisheet Builder - License",
            ["lic.heading"] = "Activate Multisheet Builder",
            ["lic.intro"] = "Paste the key from your talrebex account. The first computer that activates a key keeps it.",
            ["lic.device"] = "This computer: ",
            ["lic.get"] = "Get a key",
            ["lic.account"] = "My account",
            ["lic.activate"] = "Activate",
            ["lic.close"] = "Close",
        };

        /// <summary>
        /// "lang.en" and "lang.ar" have the same text in both tables, so each language's name stays
        /// readable in the language picker whatever the current setting.
        /// </summary>
        private static readonly Dictionary<string, string> Ar = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["app.title"] = "Multisheet Builder - تجميع مساقط DWG",

            ["help.steps"] =
                "1) أضف ملفات الـ DWG اللي عايز تجمعها، ورتّبها هنا (الأعلى = الأول).\r\n" +
                "2) دوس Analyze عشان تختار Model/Layout من كل ملف.",

            ["btn.add"] = "إضافة...",
            ["btn.delete"] = "حذف",
            ["btn.up"] = "فوق",
            ["btn.down"] = "تحت",

            ["lbl.gap"] = "المسافة بين الرسومات (وحدات):",

            ["grp.insert"] = "طريقة الإدراج",
            ["radio.xref"] = "Xref (مرجع – يفضل مربوط)",
            ["radio.merge"] = "دمج (نسخ جوه الرسمة – نهائي)",

            ["chk.layouts"] = "إنشاء لوية واحدة لكل مسقط",
            ["btn.advanced"] = "خيارات متقدمة...",
            ["chk.current"] = "استخدم الرسمة الحالية (وإلا ملف جديد)",

            ["btn.analyze"] = "تحليل",
            ["btn.build"] = "بناء ملف الماستر",
            ["btn.about"] = "عن البرنامج",

            ["lang.label"] = "اللغة",
            ["lang.auto"] = "تلقائي (النظام)",
            ["lang.en"] = "English",
            ["lang.ar"] = "العربية",

            ["dlg.add"] = "إضافة ملفات DWG",

            ["lic.title"] = "Multisheet Builder - الترخيص",
            ["lic.heading"] = "تفعيل Multisheet Builder",
            ["lic.intro"] = "الصق المفتاح من حساب talrebex. أول جهاز يفعّل المفتاح يفضّل مربوط بيه.",
            ["lic.device"] = "هذا الجهاز: ",
            ["lic.get"] = "احصل على مفتاح",
            ["lic.account"] = "حسابي",
            ["lic.activate"] = "تفعيل",
            ["lic.close"] = "إغلاق",
        };
    }
}
