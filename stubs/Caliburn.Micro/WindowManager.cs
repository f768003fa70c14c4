// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: showing a view model in
// a window or a modal dialog; the window activates the view model and closes only when it agrees.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Blocks until the dialog closes. Its owner is the application's active window.
        /// </summary>
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, context, settings);
            window.Owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w != window);
            return window.ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, context, settings).Show();
        }

        /// <summary>
        /// A view that is not a window is put into a new window sized to it. Each setting is set on
        /// the window's property of that name.
        /// </summary>
        private static Window CreateWindow(object rootModel, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            var window = view as Window ?? new Window {Content = view, SizeToContent = SizeToContent.WidthAndHeight};
            window.DataContext = rootModel;
            ViewModelBinder.Bind(rootModel, view, context, window);

            foreach (var setting in settings ?? new Dictionary<string, object>())
            {
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);
            }

            new WindowConductor(rootModel as Screen, window);
            return window;
        }

        private class WindowConductor
        {
            private readonly Screen _model;
            private readonly Window _view;
            private bool _isCloseApproved;

            internal WindowConductor(Screen model, Window view)
            {
                _model = model;
                _view = view;
                if (model == null)
                {
                    return;
                }

                model.Activate();
                view.Closing += OnClosing;
                view.Closed += OnClosed;
            }

            /// <summary>
            /// An answer given at once decides this close. A later yes closes the window again.
            /// </summary>
            private void OnClosing(object sender, CancelEventArgs e)
            {
                if (_isCloseApproved || e.Cancel)
                {
                    return;
                }

                var isAsking = true;
                bool? answer = null;
                _model.CanClose(canClose =>
                {
                    if (isAsking)
                    {
                        answer = canClose;
                    }
                    else if (canClose)
                    {
                        _isCloseApproved = true;
                        _view.Close();
                    }
                });
                isAsking = false;

                e.Cancel = answer != true;
            }

            private void OnClosed(object sender, System.EventArgs e)
            {
                _view.Closing -= OnClosing;
                _view.Closed -= OnClosed;
                _model.Deactivate(true);
            }
        }
    }
}
