using System.Windows;
using LordaNia.Model;

namespace WellaNia.Model
{
    /// <summary>
    /// The last entry of the target languages; choosing it opens the selection of a new language.
    /// </summary>
    public class NewLanguageMeta : LanguageMeta
    {
        public override string ToString()
        {
            return Application.Current?.TryFindResource("WellaNia.NewLanguage") as string ?? base.ToString();
        }
    }
}
