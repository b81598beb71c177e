using System;
using System.Collections.Generic;
using LordaNia.Model;

namespace WellaNia.Model
{
    /// <summary>
    /// Sorts languages by the name they are shown with, ignoring case; null comes first.
    /// </summary>
    public class LanguageMetaComparer : IComparer<LanguageMeta>
    {
        public int Compare(LanguageMeta x, LanguageMeta y)
        {
            return string.Compare(x?.ToString(), y?.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
