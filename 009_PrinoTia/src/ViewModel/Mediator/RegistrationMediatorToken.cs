/*
 * Token strings for IMediator messages that drive the registration flow: switching page views,
 * requesting registration, starting and stopping activation polling, refreshing the user instance,
 * and closing windows. Each value equals its constant's name.
 */
namespace PrinoTia.ViewModel.Mediator
{
  public static class RegistrationMediatorToken
  {
    public const string ShowPleaseWaitView = "ShowPleaseWaitView";

    public const string ShowWaitingForActivation = "ShowWaitingForActivation";

    public const string ShowSuccessView = "ShowSuccessView";

    public const string RequestRegistration = "RequestRegistration";

    public const string StartPollingForActivation = "StartPollingForActivation";

    public const string StopPollingForActivation = "StopPollingForActivation";

    public const string RefreshUserInstance = "RefreshUserInstance";

    public const string ShowOnlineRegistrationView = "ShowOnlineRegistrationView";
    public const string ShowUnlockKeyView = "ShowUnlockKeyView";

    public const string CloseOnlineRegistrationWindow = "CloseOnlineRegistrationWindow";

    public const string ShowFatalErrorView = "ShowFatalErrorView";
    public const string ShowSoftErrorView = "ShowSoftErrorView";
    public const string CloseRegistration = "CloseRegistration";
  }
}
