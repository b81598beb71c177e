using System.Reflection;
using System.Windows;

namespace SyncManager.Wpf.Views;

/// <summary>Tela de abertura exibida durante a inicialização do aplicativo.</summary>
public partial class SplashWindow : Window
{
    public SplashWindow()
    {
        InitializeComponent();
        Version? v = typeof(SplashWindow).Assembly.GetName().Version;
        VersionText.Text = v == null ? "" : "Versão " + v.ToString(3);
    }

    /// <summary>Mensagem de progresso exibida abaixo da barra.</summary>
    public string Status
    {
        get => StatusText.Text;
        set => StatusText.Text = value;
    }
}
