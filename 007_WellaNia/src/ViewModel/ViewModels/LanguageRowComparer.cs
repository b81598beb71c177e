/*
 * Orders LanguageRow objects through the non-generic IComparer, and the flag fixed at construction
 * decides whether translation state outranks the key.
 */
using System;
using System.Collections;

namespace WellaNia.ViewModel.ViewModels
{
    /// <summary>
    /// Sorts rows by key, then project. With untranslatedFirst, rows without a target come before
    /// the translated ones.
    /// </summary>
    public class LanguageRowComparer : IComparer
    {
        private readonly bool _untranslatedFirst;

        public LanguageRowComparer(bool untranslatedFirst)
        {
            _untranslatedFirst = untranslatedFirst;
        }

        public int Compare(object x, object y)
        {
            var rowX = (LanguageRow)x;
            var rowY = (LanguageRow)y;

            if (_untranslatedFirst)
            {
                // IsNullOrEmpty is true for a missing target, and true sorts after false, so
                // negating puts untranslated rows first: an empty target against "Hallo" gives 1,
                // returned as -1.
                int translated = string.IsNullOrEmpty(rowX.Target).CompareTo(string.IsNullOrEmpty(rowY.Target));
                if (translated != 0)
                    return -translated;
            }

            int key = string.Compare(rowX.Key, rowY.Key, StringComparison.OrdinalIgnoreCase);
            return key != 0 ? key : string.Compare(rowX.Project, rowY.Project, StringComparison.OrdinalIgnoreCase);
        }
    }
}
