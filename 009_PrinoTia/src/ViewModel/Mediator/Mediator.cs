/*
 * Publish–subscribe hub keyed by string tokens. Register attaches callbacks to a token and
 * Unregister detaches one. NotifyColleagues calls each callback for a token in registration order,
 * synchronously on the caller's thread, with an optional argument.
 */
using System;
using System.Collections.Generic;
using PrinoTia.ViewModel.Mediator.Interfaces;

namespace PrinoTia.ViewModel.Mediator
{
    public sealed class Mediator : IMediator
    {
        private readonly IDictionary<string, List<Action<Object>>> PlDict = new Dictionary<string, List<Action<object>>>();

        public void Register(string token, Action<object> callback)
        {
            if (!PlDict.ContainsKey(token))
            {
                var list = new List<Action<object>>();
                list.Add(callback);

                PlDict.Add(token, list);
            }
            else
            {
                // Duplicates are judged by declaring type and method name only, so a second
                // ErrorViewModel instance registering FatalErrorView under "ShowFatalErrorView" is
                // not added.
                bool found = false;
                foreach (Action<object> alreadyCallback in PlDict[token])
                {
                    if (alreadyCallback.Method.DeclaringType.FullName + "." + alreadyCallback.Method.Name ==
                        callback.Method.DeclaringType.FullName + "." + callback.Method.Name) found = true;
                }

                if (!found) PlDict[token].Add(callback);
            }
        }

        public void Unregister(string token, Action<object> callback)
        {
            // List.Remove drops only the first delegate equal to callback; unknown tokens are
            // ignored.
            if (PlDict.ContainsKey(token)) PlDict[token].Remove(callback);
        }

        public void NotifyColleagues(string token)
        {
            NotifyColleagues(token, null);
        }

        public void NotifyColleagues(string token, object args)
        {
            // Unknown tokens are ignored; an exception from one callback stops the remaining ones
            // and reaches the caller.
            if (PlDict.ContainsKey(token))
            {
                foreach (Action<object> callback in PlDict[token])
                {
                    callback.Invoke(args);
                }
            }
        }
    }
}
