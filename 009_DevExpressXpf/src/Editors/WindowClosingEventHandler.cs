/*
 * Specializes the weak event handler base for a window's Closing event. The shared create delegate
 * supplies the handler's OnEvent as the CancelEventHandler. The shared detach delegate casts the
 * source to Window and unsubscribes that same handler, and the cast throws if the source is not a
 * Window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using DevExpress.Data.Utils;


namespace DevExpress.Xpf.Editors {
    public class WindowClosingEventHandler<TOwner> : WeakEventHandler<TOwner, EventArgs, CancelEventHandler> where TOwner : class {
        static readonly Action<WeakEventHandler<TOwner, EventArgs, CancelEventHandler>, object> detachAction = (h, o) => ((Window)o).Closing -= h.Handler;
        static readonly Func<WeakEventHandler<TOwner, EventArgs, CancelEventHandler>, CancelEventHandler> create = h => h.OnEvent;

        public WindowClosingEventHandler(TOwner owner,
            Action<TOwner, object, EventArgs> onEventAction)
            : base(owner, onEventAction, detachAction, create) {
        }
    }
}
