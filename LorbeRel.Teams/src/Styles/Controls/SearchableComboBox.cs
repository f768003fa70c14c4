/*
 * A ComboBox whose drop-down list can be narrowed by typing into a search box from its template.
 * OnApplyTemplate binds the typed text to SearchText. Any change to SearchText or SearchFilter
 * runs RefreshFilter, which installs either the supplied predicate or a culture-aware substring
 * match as the items filter. It then sizes the selected item's container by that filter and
 * scrolls the list back to the top. The selected item passes both filters, and closing the
 * drop-down clears the search text, which refreshes the list again.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace LorbeRel.Teams.Styles.Controls
{
    public class SearchableComboBox : ComboBox
    {
        public static readonly DependencyProperty IsSearchableProperty =
            DependencyProperty.Register(nameof(IsSearchable), typeof(bool), typeof(SearchableComboBox),
                new PropertyMetadata(true));

        /// <summary>
        /// Binds two-way by default, so a bound view model sees the typed text. Each change re-runs
        /// the filter through Refresh.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(SearchableComboBox),
                new FrameworkPropertyMetadata(string.Empty, Refresh) { BindsTwoWayByDefault = true });

        /// <summary>
        /// An optional predicate that takes an item and the search text. When it is null, the
        /// culture-aware default match is used instead. Changing it also re-runs the filter.
        /// </summary>
        public static readonly DependencyProperty SearchFilterProperty =
            DependencyProperty.Register(nameof(SearchFilter), typeof(Func<object, string, bool>), typeof(SearchableComboBox),
                new PropertyMetadata(null, Refresh));

        public static readonly DependencyProperty ArrowIconSizeProperty =
            DependencyProperty.Register(nameof(ArrowIconSize), typeof(double), typeof(SearchableComboBox),
                new PropertyMetadata(12.0));

        public static readonly DependencyProperty DropDownWidthProperty =
            DependencyProperty.Register(nameof(DropDownWidth), typeof(double), typeof(SearchableComboBox),
                new PropertyMetadata(double.NaN));

        public bool IsSearchable
        {
            get => (bool)GetValue(IsSearchableProperty);
            set => SetValue(IsSearchableProperty, value);
        }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public Func<object, string, bool> SearchFilter
        {
            get => (Func<object, string, bool>)GetValue(SearchFilterProperty);
            set => SetValue(SearchFilterProperty, value);
        }

        public double ArrowIconSize
        {
            get => (double)GetValue(ArrowIconSizeProperty);
            set => SetValue(ArrowIconSizeProperty, value);
        }

        public double DropDownWidth
        {
            get => (double)GetValue(DropDownWidthProperty);
            set => SetValue(DropDownWidthProperty, value);
        }

        static SearchableComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchableComboBox), new FrameworkPropertyMetadata(typeof(SearchableComboBox)));
        }

        public SearchableComboBox()
        {
            // Clearing the text fires Refresh, so the next opening starts from the unfiltered
            // list.
            DropDownClosed += (o, args) =>
            {
                SearchText = "";
            };
            // Item containers are generated lazily, so the selected item's container may not exist
            // yet when RefreshFilter runs. This handler reapplies the sizing once the containers
            // exist.
            ItemContainerGenerator.StatusChanged += (sender, e) =>
            {
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                {
                    HideSelectedItem();
                }
            };
            // Installs a filter at construction, so Items.Filter is already set when a later
            // HideSelectedItem call invokes it.
            RefreshFilter();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template without a TextBox named PART_SearchTextBox gets no search-box wiring.
            // Filtering still follows SearchText if it is set some other way.
            var templateChild = GetTemplateChild("PART_SearchTextBox");
            if (!(templateChild is TextBox tb))
            {
                return;
            }

            // The PropertyChanged trigger pushes every keystroke into SearchText instead of
            // waiting for focus loss, so the list filters while the user types.
            var searchTextBinding = new Binding("SearchText") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, searchTextBinding);

            // Focus is queued through the dispatcher, so it runs after the current
            // drop-down-opened processing has finished.
            DropDownOpened += (sender, e) => Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(() =>
            {
                tb.Focus();
            }));
        }

        private void RefreshFilter()
        {

            if (SearchFilter != null)
            {
                Items.Filter = SuppliedFilter;
            }
            else
            {
                Items.Filter = DefaultFilter;
            }

            HideSelectedItem();

            var itemsHost = FindItemsHost(this);
            var scrollViewer = FindParentScrollViewer(itemsHost);
            scrollViewer?.ScrollToTop();
        }

        /// <summary>
        /// Blank search text matches everything, and the selected item always passes, before the
        /// supplied predicate is consulted.
        /// </summary>
        private bool SuppliedFilter(object o)
        {
            return string.IsNullOrWhiteSpace(SearchText) || o == SelectedItem || SearchFilter(o, SearchText);
        }

        private bool DefaultFilter(object o)
        {
            if (string.IsNullOrWhiteSpace(SearchText) || o == SelectedItem)
            {
                return true;
            }

            // Runs a case- and accent-insensitive substring search in the current culture. For
            // example, the search "cafe" matches an item whose ToString is "Café Berlin". A null
            // item compares as an empty string, so it never matches a non-blank search.
            return CultureInfo.CurrentCulture.CompareInfo.IndexOf(o?.ToString() ?? "", SearchText, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
        }

        private void HideSelectedItem()
        {
            // If the selected item has no generated container yet, there is nothing to size. The
            // StatusChanged handler calls this method again once containers are generated.
            var frameworkElement = ItemContainerGenerator.ContainerFromItem(SelectedItem) as FrameworkElement;
            if (frameworkElement == null)
            {
                return;
            }
            // When the active filter accepts the selected item, its container gets a NaN height
            // (automatic sizing) and is enabled. When the filter rejects it, the container gets a
            // height of 0 and is disabled, but it stays in Items.
            var showSelected = Items.Filter(SelectedItem);
            frameworkElement.Height = showSelected ? double.NaN : 0;
            frameworkElement.IsEnabled = showSelected;
        }

        /// <summary>
        /// A single static callback is shared by SearchText and SearchFilter, and it forwards to
        /// the instance's RefreshFilter.
        /// </summary>
        private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SearchableComboBox comboBox))
            {
                return;
            }

            comboBox.RefreshFilter();
        }

        /// <summary>
        /// Searches the visual tree depth-first for the panel marked IsItemsHost. Popup content is
        /// not a visual child of the Popup, so the Popup's Child is searched separately when
        /// nothing is found below it. Returns null when no such panel exists, for example before
        /// the template is applied.
        /// </summary>
        private static Panel FindItemsHost(DependencyObject o)
        {
            if (o is Panel panel && panel.IsItemsHost)
            {
                return panel;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                var child = VisualTreeHelper.GetChild(o, i);
                var result = FindItemsHost(child);
                if (result != null)
                {
                    return result;
                }
            }

            if (o is Popup popup && popup.Child != null)
            {
                return FindItemsHost(popup.Child);
            }

            return null;
        }

        /// <summary>
        /// Walks up from the items host, starting at its parent, to the nearest ScrollViewer
        /// ancestor. A null start, meaning no items host was found, yields null, and RefreshFilter
        /// then skips the scroll reset.
        /// </summary>
        private static ScrollViewer FindParentScrollViewer(DependencyObject o)
        {
            if (o == null)
            {
                return null;
            }

            while (o != null)
            {
                o = VisualTreeHelper.GetParent(o);

                if (o is ScrollViewer result)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
