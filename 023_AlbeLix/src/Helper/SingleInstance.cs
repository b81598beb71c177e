using System.Windows.Input;

namespace AlbeLix.Helper
{
    /// <summary>
    /// Keeps the application from running twice; see <see cref="ApplicationHelper.RegisterSingleInstance"/>.
    /// </summary>
    public static class SingleInstance
    {
        public static bool Register(string name, ICommand command, object commandParameter) => ApplicationHelper.RegisterSingleInstance(name, command, commandParameter);
    }
}
