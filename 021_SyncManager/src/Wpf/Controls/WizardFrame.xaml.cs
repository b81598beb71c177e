/*
 * Lookless control that only carries the wizard chrome's data: title, subtitle, step list, main
 * content, footer buttons and note, and the close and navigate commands. It adds no behaviour of
 * its own. Its look comes from the default style found through the type key set in the static
 * constructor.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyncManager.Wpf.Controls;

/// <summary>
/// Chrome único do wizard operacional completo (sidebar de etapas + conteúdo +
/// rodapé fixo) — compartilhado por TODOS os wizards do produto (FTP e
/// Automação), um único controle parametrizado, não um estilo por tela.
/// </summary>
public class WizardFrame : Control
{
    /// <summary>
    /// Every property is registered without metadata, so each one defaults to null, strings
    /// included. None binds two-way by default.
    /// </summary>
    public static readonly DependencyProperty WizardTitleProperty = Reg<string>(nameof(WizardTitle));
    public static readonly DependencyProperty WizardSubtitleProperty = Reg<string>(nameof(WizardSubtitle));
    public static readonly DependencyProperty StepsProperty = Reg<IEnumerable>(nameof(Steps));
    public static readonly DependencyProperty WizardContentProperty = Reg<object>(nameof(WizardContent));
    public static readonly DependencyProperty FooterButtonsProperty = Reg<object>(nameof(FooterButtons));
    public static readonly DependencyProperty FooterNoteProperty = Reg<string>(nameof(FooterNote));
    public static readonly DependencyProperty CloseCommandProperty = Reg<ICommand>(nameof(CloseCommand));
    public static readonly DependencyProperty NavigateCommandProperty = Reg<ICommand>(nameof(NavigateCommand));

    /// <summary>
    /// Pointing DefaultStyleKey at this type makes WPF look up the implicit style keyed by
    /// WizardFrame. Without it the control would fall back to Control's style and have no template.
    /// </summary>
    static WizardFrame() =>
        DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardFrame),
            new FrameworkPropertyMetadata(typeof(WizardFrame)));

    /// <summary>
    /// T sets only the registered property type, which SetValue checks, so assigning a value of
    /// another type throws.
    /// </summary>
    private static DependencyProperty Reg<T>(string name) =>
        DependencyProperty.Register(name, typeof(T), typeof(WizardFrame));

    public string WizardTitle { get => (string)GetValue(WizardTitleProperty); set => SetValue(WizardTitleProperty, value); }
    public string WizardSubtitle { get => (string)GetValue(WizardSubtitleProperty); set => SetValue(WizardSubtitleProperty, value); }
    public IEnumerable Steps { get => (IEnumerable)GetValue(StepsProperty); set => SetValue(StepsProperty, value); }
    public object WizardContent { get => GetValue(WizardContentProperty); set => SetValue(WizardContentProperty, value); }
    public object FooterButtons { get => GetValue(FooterButtonsProperty); set => SetValue(FooterButtonsProperty, value); }
    public string FooterNote { get => (string)GetValue(FooterNoteProperty); set => SetValue(FooterNoteProperty, value); }
    /// <summary>
    /// The command properties only hold references; nothing in this class executes them.
    /// </summary>
    public ICommand CloseCommand { get => (ICommand)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
    public ICommand NavigateCommand { get => (ICommand)GetValue(NavigateCommandProperty); set => SetValue(NavigateCommandProperty, value); }
}
