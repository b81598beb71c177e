/*
 * Implements Autofac's IContainer with no registrations and no real scopes. Code that needs an
 * IContainer can construct and dispose it, but it resolves nothing and creates no lifetime scopes.
 * The properties are plain settable slots, and ChildLifetimeScopeBeginning is the only event this
 * class raises.
 */
using Autofac;
using Autofac.Core;
using Autofac.Core.Lifetime;
using Autofac.Core.Registration;
using Autofac.Core.Resolving;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FirewallPro.Mocks
{
    public class MockAutofacContainer : IContainer
    {
        /// <summary>
        /// The events start with empty handlers, so the raise calls below work when nobody has
        /// subscribed.
        /// </summary>
        public event EventHandler<LifetimeScopeBeginningEventArgs> ChildLifetimeScopeBeginning = (c, d) => { };
        public event EventHandler<LifetimeScopeEndingEventArgs> CurrentScopeEnding = (c, d) => { };

        public event EventHandler<ResolveOperationBeginningEventArgs> ResolveOperationBeginning = (c, d) => { };

        private bool disposedValue;

        public MockAutofacContainer()
        {
        }

        public IDisposer Disposer { get; set; }

        /// <summary>
        /// Diagnostics of the resolve operations (Autofac 6); the mock resolves nothing, so nothing listens.
        /// </summary>
        public System.Diagnostics.DiagnosticListener DiagnosticSource { get; } = new System.Diagnostics.DiagnosticListener("MockAutofacContainer");

        public object Tag { get; set; }

        public IComponentRegistry ComponentRegistry { get; set; }

        /// <summary>
        /// Every overload raises ChildLifetimeScopeBeginning with null scope arguments and returns
        /// null instead of a scope.
        /// </summary>
        public ILifetimeScope BeginLifetimeScope()
        {
            this.ChildLifetimeScopeBeginning(this, new LifetimeScopeBeginningEventArgs(null));
            return null;
        }

        public ILifetimeScope BeginLifetimeScope(object tag)
        {
            this.ChildLifetimeScopeBeginning(this, new LifetimeScopeBeginningEventArgs(null));
            return null;
        }

        public ILifetimeScope BeginLifetimeScope(Action<ContainerBuilder> configurationAction)
        {
            this.ChildLifetimeScopeBeginning(this, new LifetimeScopeBeginningEventArgs(null));
            return null;
        }

        public ILifetimeScope BeginLifetimeScope(object tag, Action<ContainerBuilder> configurationAction)
        {
            this.ChildLifetimeScopeBeginning(this, new LifetimeScopeBeginningEventArgs(null));
            return null;
        }

        /// <summary>
        /// Both ResolveComponent overloads ignore their input and return a new plain object, which
        /// cannot be cast to any requested service.
        /// </summary>
        public object ResolveComponent(IComponentRegistration registration, IEnumerable<Parameter> parameters)
        {
            return new object();
        }

        /// <summary>
        /// Only records disposal; there is nothing to release, so repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public object ResolveComponent(ResolveRequest request)
        {
            return new object();
        }

        /// <summary>
        /// Completes synchronously once Dispose has run.
        /// </summary>
        public ValueTask DisposeAsync()
        {
            this.Dispose();
            return default(ValueTask);
        }
    }
}
