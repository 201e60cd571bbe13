using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Common.NET
{
    /// <summary>
    /// Lists the cultures whose satellite resources the running program ships.
    /// </summary>
    public class LanguageCollector
    {
        public enum LanguageNameDisplay
        {
            NativeName,
            LocalName
        }

        public CultureInfoDisplayItem[] GetLanguages(LanguageNameDisplay display, out int index)
        {
            List<CultureInfoDisplayItem> items = new List<CultureInfoDisplayItem>();
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string dir in Directory.GetDirectories(baseDir))
            {
                // Only subfolders that hold a satellite assembly count; the folder name is the
                // culture name, such as "de".
                if (Directory.GetFiles(dir, "*.resources.dll").Length == 0)
                    continue;
                try
                {
                    items.Add(new CultureInfoDisplayItem(CultureInfo.GetCultureInfo(Path.GetFileName(dir)), display));
                }
                catch (CultureNotFoundException)
                {
                }
            }
            // Sorted by the shown text, so the list order matches what the user reads.
            items.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));

            CultureInfo current = CultureInfo.CurrentUICulture;
            // The current UI culture or its parent matches, so "de-DE" finds "de". The index is -1
            // if none is listed.
            index = items.FindIndex(i => i.CultureInfo.Name == current.Name || i.CultureInfo.Name == current.Parent.Name);
            return items.ToArray();
        }
    }

    /// <summary>
    /// A culture as a list entry, shown by its native name or by its name in the local language.
    /// </summary>
    public class CultureInfoDisplayItem
    {
        private readonly LanguageCollector.LanguageNameDisplay m_display;

        public CultureInfoDisplayItem(CultureInfo culture, LanguageCollector.LanguageNameDisplay display)
        {
            CultureInfo = culture;
            m_display = display;
        }

        public CultureInfo CultureInfo { get; private set; }

        public override string ToString()
        {
            return m_display == LanguageCollector.LanguageNameDisplay.NativeName ? CultureInfo.NativeName : CultureInfo.DisplayName;
        }
    }
}
