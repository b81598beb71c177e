/*
 * Message hub where callbacks register under string tokens and are notified by token, with
 * optional arguments.
 */
using System;

namespace PrinoTia.ViewModel.Mediator.Interfaces
{
  public interface IMediator
  {
    void Register(string token, Action<object> callback);

    void Unregister(string token, Action<object> callback);

    void NotifyColleagues(string token);

    void NotifyColleagues(string token, object args);
  }
}
