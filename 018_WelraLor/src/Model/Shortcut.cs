namespace WelraLor.Model
{
    /// <summary>
    /// A shell link (.lnk) to path; the format is written by the VelneRa shortcut.
    /// </summary>
    public class Shortcut : VelneRa.Helpers.Shortcut
    {
        public Shortcut(string path) : base(path)
        {
        }
    }
}
