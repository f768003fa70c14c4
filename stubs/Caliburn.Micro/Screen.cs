// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: a screen that is
// activated, deactivated and closed by its conductor or its window, and knows the views attached
// to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IActivate
    {
        bool IsActive { get; }

        void Activate();
    }

    public interface IClose
    {
        void TryClose(bool? dialogResult = null);
    }

    public class ViewAttachedEventArgs : EventArgs
    {
        internal ViewAttachedEventArgs(object view, object context)
        {
            View = view;
            Context = context;
        }

        public object View { get; }

        public object Context { get; }
    }

    public class Screen : PropertyChangedBase, IActivate, IClose
    {
        private static readonly object DefaultContext = new object();

        private readonly Dictionary<object, object> _views = new Dictionary<object, object>();
        private string _displayName;
        private bool _isActive;

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        public string DisplayName
        {
            get => _displayName;
            set => Set(ref _displayName, value);
        }

        public bool IsActive
        {
            get => _isActive;
            private set => Set(ref _isActive, value);
        }

        /// <summary>
        /// The conductor holding this screen, or null when a window holds it.
        /// </summary>
        public object Parent { get; set; }

        public void Activate()
        {
            if (IsActive)
            {
                return;
            }

            IsActive = true;
            OnActivate();
        }

        /// <summary>
        /// Closing also forgets the views, so the screen gets new ones when shown again.
        /// </summary>
        internal void Deactivate(bool close)
        {
            if (IsActive)
            {
                IsActive = false;
                OnDeactivate(close);
            }

            if (close)
            {
                _views.Clear();
            }
        }

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>
        /// A conductor closes its item; otherwise the screen's windows are closed, which asks
        /// CanClose first.
        /// </summary>
        public virtual void TryClose(bool? dialogResult = null)
        {
            if (Parent is IConductor conductor)
            {
                conductor.CloseItem(this);
                return;
            }

            foreach (var window in _views.Values.OfType<Window>().ToList())
            {
                window.Close();
            }
        }

        public virtual object GetView(object context = null)
        {
            return _views.TryGetValue(context ?? DefaultContext, out var view) ? view : null;
        }

        internal void AttachView(object view, object context)
        {
            _views[context ?? DefaultContext] = view;
            OnViewAttached(view, context);
            ViewAttached?.Invoke(this, new ViewAttachedEventArgs(view, context));
        }

        protected virtual void OnViewAttached(object view, object context)
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate(bool close)
        {
        }
    }
}
