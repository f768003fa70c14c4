// Stand-in for Caliburn.Micro 3.2.0, written from LorbeRel Teams' callers: a screen conducting one
// active item, and its variant keeping a collection of items of which one is active.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Caliburn.Micro
{
    internal interface IConductor
    {
        void CloseItem(object item);
    }

    /// <summary>
    /// Activating another item asks the previous one whether it can close, then closes it.
    /// </summary>
    public class Conductor<T> : Screen, IConductor where T : class
    {
        private T _activeItem;

        public T ActiveItem
        {
            get => _activeItem;
            set => ActivateItem(value);
        }

        public virtual void ActivateItem(T item)
        {
            // Compares by reference, while Caliburn.Micro uses Equals, so an item that overrides
            // Equals counts as a new item here.
            if (item != null && ReferenceEquals(item, _activeItem))
            {
                if (IsActive)
                {
                    (item as Screen)?.Activate();
                }

                return;
            }

            // A refused close leaves everything as it was and reports nothing; Caliburn.Micro also
            // reports the outcome through its ActivationProcessed event, which this stub lacks.
            CanCloseItem(_activeItem, () => ChangeActiveItem(item, true));
        }

        /// <summary>
        /// The item becomes the child of this conductor and is activated when this is active.
        /// </summary>
        internal void ChangeActiveItem(T item, bool closePrevious)
        {
            (_activeItem as Screen)?.Deactivate(closePrevious);

            if (item is Screen screen)
            {
                screen.Parent = this;
            }

            _activeItem = item;
            NotifyOfPropertyChange(nameof(ActiveItem));

            if (IsActive)
            {
                (item as Screen)?.Activate();
            }
        }

        void IConductor.CloseItem(object item)
        {
            CloseItem((T) item);
        }

        internal virtual void CloseItem(T item)
        {
            CanCloseItem(item, () =>
            {
                if (ReferenceEquals(item, _activeItem))
                {
                    ChangeActiveItem(null, true);
                }
                else
                {
                    (item as Screen)?.Deactivate(true);
                }
            });
        }

        internal static void CanCloseItem(T item, Action close)
        {
            if (item is Screen screen)
            {
                screen.CanClose(canClose =>
                {
                    if (canClose)
                    {
                        close();
                    }
                });
            }
            else
            {
                close();
            }
        }

        public override void CanClose(Action<bool> callback)
        {
            if (_activeItem is Screen screen)
            {
                screen.CanClose(callback);
            }
            else
            {
                callback(true);
            }
        }

        protected override void OnActivate()
        {
            (_activeItem as Screen)?.Activate();
        }

        protected override void OnDeactivate(bool close)
        {
            (_activeItem as Screen)?.Deactivate(close);
        }

        public static class Collection
        {
            /// <summary>
            /// Activating another item only deactivates the previous one, which stays in Items.
            /// Closing an item removes it and activates its neighbour; closing the conductor closes
            /// and removes all items, leaving none active.
            /// </summary>
            public class OneActive : Conductor<T>
            {
                public BindableCollection<T> Items { get; } = new BindableCollection<T>();

                public override void ActivateItem(T item)
                {
                    if (item != null && ReferenceEquals(item, ActiveItem))
                    {
                        base.ActivateItem(item);
                        return;
                    }

                    if (item != null && !Items.Contains(item))
                    {
                        Items.Add(item);
                    }

                    ChangeActiveItem(item, false);
                }

                internal override void CloseItem(T item)
                {
                    CanCloseItem(item, () =>
                    {
                        if (ReferenceEquals(item, ActiveItem))
                        {
                            var index = Items.IndexOf(item);
                            var next = Items.Count > 1 ? Items[index == 0 ? 1 : index - 1] : null;
                            ChangeActiveItem(next, true);
                        }
                        else
                        {
                            (item as Screen)?.Deactivate(true);
                        }

                        Items.Remove(item);
                    });
                }

                public override void CanClose(Action<bool> callback)
                {
                    // Stops asking at the first screen that refuses, while Caliburn.Micro's
                    // default close strategy asks every item before answering.
                    CanCloseAll(Items.OfType<Screen>().ToList(), 0, callback);
                }

                private static void CanCloseAll(IList<Screen> screens, int index, Action<bool> callback)
                {
                    if (index == screens.Count)
                    {
                        callback(true);
                        return;
                    }

                    screens[index].CanClose(canClose =>
                    {
                        if (canClose)
                        {
                            CanCloseAll(screens, index + 1, callback);
                        }
                        else
                        {
                            callback(false);
                        }
                    });
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        base.OnDeactivate(false);
                        return;
                    }

                    // Sets ActiveItem to null before closing the items, unlike Caliburn.Micro,
                    // whose OneActive keeps ActiveItem when it closes and clears Items.
                    ChangeActiveItem(null, true);
                    foreach (var screen in Items.OfType<Screen>().ToList())
                    {
                        screen.Deactivate(true);
                    }

                    Items.Clear();
                }
            }
        }
    }
}
