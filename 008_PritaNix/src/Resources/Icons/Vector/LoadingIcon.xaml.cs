namespace PritaNix.Resources.Icons.Vector
{
    /// <summary>
    /// Vector loading indicator, drawn in the Foreground brush.
    /// </summary>
    public partial class LoadingIcon
    {
        public LoadingIcon()
        {
            InitializeComponent();
        }
    }
}
