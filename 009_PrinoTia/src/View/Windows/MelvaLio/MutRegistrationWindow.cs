namespace PrinoTia.View.Windows.MelvaLio
{
    /// <summary>
    /// The default registration window. The MelvaLio edition registers offline when it is closed.
    /// </summary>
    public class MutRegistrationWindow : DefaultRegistrationWindow
    {
    }
}
