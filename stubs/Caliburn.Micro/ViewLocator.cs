// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: views and view models
// find each other by name (Main.MainViewModel and Main.MainView, in the same assembly), and a view
// is bound to its view model: DataContext, then its named elements by the conventions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewModelLocator
    {
        /// <summary>
        /// A view that already has a DataContext keeps it; otherwise its view model is resolved
        /// from the container, or null when there is none by that name.
        /// </summary>
        public static object LocateForView(object view)
        {
            if (view is FrameworkElement element && element.DataContext != null)
            {
                return element.DataContext;
            }

            var modelType = view.GetType().Assembly.GetType(view.GetType().FullName + "Model");
            return modelType == null ? null : IoC.GetInstance(modelType, null);
        }
    }

    internal static class ViewLocator
    {
        /// <summary>
        /// A screen's view that is no window is used again, taken out of the content control that
        /// showed it before; a window is always new, as a closed one cannot be shown again.
        /// </summary>
        internal static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is Screen screen && screen.GetView(context) is FrameworkElement cached && !(cached is Window))
            {
                if (cached.Parent is ContentControl previousLocation && previousLocation != displayLocation)
                {
                    previousLocation.Content = null;
                }

                if (cached.Parent == null || cached.Parent == displayLocation)
                {
                    return cached;
                }
            }

            var modelName = model.GetType().FullName;
            var viewName = modelName.EndsWith("ViewModel")
                ? modelName.Substring(0, modelName.Length - "Model".Length)
                : modelName + "View";
            var viewType = model.GetType().Assembly.GetType(viewName);

            return viewType == null
                ? new TextBlock {Text = $"Cannot find view for {modelName}."}
                : (UIElement) Activator.CreateInstance(viewType);
        }
    }

    public static class ViewModelBinder
    {
        private static readonly DependencyProperty BoundModelProperty = DependencyProperty.RegisterAttached(
            "BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            Bind(viewModel, view, context, view);
        }

        /// <summary>
        /// A view is bound to a view model once. The attached view, which the window manager gives
        /// as the window around the view, is what the screen keeps.
        /// </summary>
        internal static void Bind(object viewModel, DependencyObject view, object context, object attachedView)
        {
            if (view.GetValue(BoundModelProperty) != viewModel)
            {
                view.SetValue(BoundModelProperty, viewModel);
                if (view is FrameworkElement element)
                {
                    element.DataContext = viewModel;
                    BindNamedElements(viewModel, element);
                }
            }

            if (viewModel is Screen screen && screen.GetView(context) != attachedView)
            {
                screen.AttachView(attachedView, context);
            }
        }

        /// <summary>
        /// An element named like a public method runs it on the element's default event; one named
        /// like a property is bound to it.
        /// </summary>
        private static void BindNamedElements(object viewModel, FrameworkElement view)
        {
            var modelType = viewModel.GetType();
            foreach (var element in GetNamedElements(view))
            {
                if (modelType.GetMethods().Any(m => m.Name == element.Name))
                {
                    if (string.IsNullOrEmpty(Message.GetAttach(element)))
                    {
                        Message.SetAttach(element, element.Name);
                    }
                }
                else
                {
                    var property = modelType.GetProperties().FirstOrDefault(p => p.Name == element.Name);
                    if (property != null)
                    {
                        ConventionManager.BindProperty(element, property);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the logical tree below the view. A nested user control or window is another view,
        /// so only its own name counts.
        /// </summary>
        private static List<FrameworkElement> GetNamedElements(FrameworkElement view)
        {
            var found = new List<FrameworkElement>();
            var pending = new Queue<object>(LogicalTreeHelper.GetChildren(view).Cast<object>());
            while (pending.Count > 0)
            {
                if (!(pending.Dequeue() is FrameworkElement element))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(element.Name))
                {
                    found.Add(element);
                }

                if (element is UserControl || element is Window)
                {
                    continue;
                }

                foreach (var child in LogicalTreeHelper.GetChildren(element))
                {
                    pending.Enqueue(child);
                }
            }

            return found;
        }
    }

    /// <summary>
    /// A content control showing a view model shows the view located for it, bound to it.
    /// </summary>
    internal static class View
    {
        internal static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host))
            {
                return;
            }

            var model = e.NewValue;
            if (model == null || model is string || model.GetType().IsValueType)
            {
                host.Content = model;
                return;
            }

            var view = ViewLocator.LocateForModel(model, host, null);
            ViewModelBinder.Bind(model, view, null);
            host.Content = view;
        }
    }

    /// <summary>
    /// Set by the bootstrapper to its container.
    /// </summary>
    internal static class IoC
    {
        internal static Func<Type, string, object> GetInstance = (service, key) => Activator.CreateInstance(service);
    }
}
