/*
 * Lets code swap the outlet that Push uses for the length of a scope, separately in each async
 * flow. PushOutlet creates a ScopeStack that links to the previous top and becomes the new top,
 * and disposing it puts the previous one back.
 */
using System;
using System.Threading;
using TelemetryClient.Contracts.Outlets;

namespace TelemetryClient.Implementations.Outlets
{
    public class ScopedOutlet<T>
    {
        private readonly AsyncLocal<ScopeStack> _scopeStack = new AsyncLocal<ScopeStack>();

        public class ScopeStack : IDisposable
        {
            private bool _disposed;
            private readonly ScopeStack _parent;
            private readonly ScopedOutlet<T> _scopedOutlet;
            public readonly Outlet<T> _outlet;
            
            internal ScopeStack(ScopedOutlet<T> scopedOutlet, Outlet<T> outlet)
            {
                _scopedOutlet = scopedOutlet;
                _parent = _scopedOutlet.Stack;
                _scopedOutlet.Stack = this;
                _outlet = outlet;
            }
            
            /// <summary>
            /// Scopes must be disposed in reverse order: disposing an outer scope first restores
            /// its parent and drops the inner scopes as well.
            /// </summary>
            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                _scopedOutlet.Stack = _parent;
            }

        }
        
        private ScopeStack Stack
        {
            get => _scopeStack.Value;
            set => _scopeStack.Value = value;
        }

        private Outlet<T> TheOutlet => Stack._outlet;

        public void Push(T t)
        {
            // With no scope pushed in this flow, Stack is null and this throws.
            TheOutlet(t);
        }

        public ScopeStack PushOutlet(Outlet<T> outlet)
        {
            return new ScopeStack(this, outlet);
        }
    }
}
