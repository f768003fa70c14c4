// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: for each kind of element,
// the event that runs its action and the property that shows a view model's value of the same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interactivity;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace Caliburn.Micro
{
    public class ElementConvention
    {
        internal ElementConvention(Type elementType, DependencyProperty property, string eventName)
        {
            ElementType = elementType;
            Property = property;
            EventName = eventName;
        }

        internal Type ElementType { get; }

        internal DependencyProperty Property { get; }

        internal string EventName { get; }

        public TriggerBase CreateTrigger()
        {
            return new System.Windows.Interactivity.EventTrigger {EventName = EventName};
        }
    }

    public static class ConventionManager
    {
        /// <summary>
        /// This table is fixed in this stub, whereas Caliburn.Micro lets callers add or replace
        /// conventions through AddElementConvention.
        /// </summary>
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new[]
        {
            new ElementConvention(typeof(FrameworkElement), null, "Loaded"),
            new ElementConvention(typeof(ContentControl), ContentControl.ContentProperty, "Loaded"),
            new ElementConvention(typeof(ButtonBase), null, "Click"),
            new ElementConvention(typeof(ToggleButton), ToggleButton.IsCheckedProperty, "Click"),
            new ElementConvention(typeof(MenuItem), null, "Click"),
            new ElementConvention(typeof(TextBox), TextBox.TextProperty, "TextChanged"),
            new ElementConvention(typeof(TextBlock), TextBlock.TextProperty, "Loaded"),
            new ElementConvention(typeof(PasswordBox), null, "PasswordChanged"),
            new ElementConvention(typeof(Image), Image.SourceProperty, "Loaded"),
            new ElementConvention(typeof(ItemsControl), ItemsControl.ItemsSourceProperty, "Loaded"),
            new ElementConvention(typeof(Selector), ItemsControl.ItemsSourceProperty, "SelectionChanged")
        }.ToDictionary(c => c.ElementType);

        /// <summary>
        /// Items with no template of their own show the view of each item.
        /// </summary>
        private static readonly DataTemplate DefaultItemTemplate = CreateDefaultItemTemplate();

        /// <summary>
        /// The convention of the nearest base type that has one.
        /// </summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                if (ElementConventions.TryGetValue(type, out var convention))
                {
                    return convention;
                }
            }

            return null;
        }

        /// <summary>
        /// Leaves an element already bound alone. A property with no public setter is bound one
        /// way; a text box updates its property on each change. A content control given a view
        /// model shows its view; a selector also binds its selected item to Active, Selected or
        /// Current and the singular of the name (Items: ActiveItem).
        /// </summary>
        internal static void BindProperty(FrameworkElement element, PropertyInfo property)
        {
            var convention = GetElementConvention(element.GetType());
            if (convention?.Property == null
                || BindingOperations.IsDataBound(element, convention.Property)
                || BindingOperations.IsDataBound(element, View.ModelProperty))
            {
                return;
            }

            if (element is ContentControl && !IsPlainValue(property.PropertyType))
            {
                BindingOperations.SetBinding(element, View.ModelProperty, new Binding(property.Name));
                return;
            }

            var binding = new Binding(property.Name);
            if (property.GetSetMethod() == null)
            {
                binding.Mode = BindingMode.OneWay;
            }

            if (element is TextBox)
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }

            BindingOperations.SetBinding(element, convention.Property, binding);

            if (element is ItemsControl items && items.ItemTemplate == null && items.ItemTemplateSelector == null
                && string.IsNullOrEmpty(items.DisplayMemberPath) && !IsPlainValue(GetItemType(property.PropertyType)))
            {
                items.ItemTemplate = DefaultItemTemplate;
            }

            if (element is Selector selector && !BindingOperations.IsDataBound(selector, Selector.SelectedItemProperty))
            {
                // This stub drops only one trailing s, so Categories looks for ActiveCategorie.
                // Caliburn.Micro's Singularize instead turns a trailing ies into y (Categories
                // gives Category) and trims every trailing s.
                var singular = property.Name.EndsWith("s") ? property.Name.Substring(0, property.Name.Length - 1) : property.Name;
                var selected = new[] {"Active", "Selected", "Current"}
                    .Select(prefix => property.ReflectedType?.GetProperties().FirstOrDefault(p => p.Name == prefix + singular))
                    .FirstOrDefault(p => p != null);
                if (selected != null)
                {
                    BindingOperations.SetBinding(selector, Selector.SelectedItemProperty, new Binding(selected.Name)
                    {
                        Mode = selected.GetSetMethod() == null ? BindingMode.OneWay : BindingMode.TwoWay
                    });
                }
            }
        }

        private static bool IsPlainValue(Type type)
        {
            return type.IsValueType || type == typeof(string);
        }

        private static Type GetItemType(Type collectionType)
        {
            return collectionType.GetInterfaces().Concat(new[] {collectionType})
                       .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                       ?.GetGenericArguments()[0]
                   ?? typeof(object);
        }

        private static DataTemplate CreateDefaultItemTemplate()
        {
            var content = new FrameworkElementFactory(typeof(ContentControl));
            content.SetBinding(View.ModelProperty, new Binding());
            var template = new DataTemplate {VisualTree = content};
            template.Seal();
            return template;
        }
    }
}
