// Stand-in for System.Windows.Interactivity (package System.Windows.Interactivity.WPF 2.0.20525),
// written from LorbeRel Teams' callers: the trigger collection of an element, to which triggers are
// added and from which they are removed, each attached to that element while it is in it.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        /// <summary>
        /// Created on first use and kept on the element.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (!(obj.GetValue(TriggersProperty) is TriggerCollection triggers))
            {
                triggers = new TriggerCollection();
                triggers.Attach(obj);
                obj.SetValue(TriggersProperty, triggers);
            }

            return triggers;
        }
    }

    /// <summary>
    /// Items added while the collection is attached are attached to the same object; removed items
    /// are detached.
    /// </summary>
    public abstract class AttachableCollection<T> : Collection<T>
    {
        private DependencyObject _associatedObject;

        internal void Attach(DependencyObject obj)
        {
            _associatedObject = obj;
            foreach (var item in this)
            {
                AttachItem(item, obj);
            }
        }

        internal void Detach()
        {
            foreach (var item in this)
            {
                DetachItem(item);
            }

            _associatedObject = null;
        }

        internal abstract void AttachItem(T item, DependencyObject obj);

        internal abstract void DetachItem(T item);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (_associatedObject != null)
            {
                AttachItem(item, _associatedObject);
            }
        }

        protected override void SetItem(int index, T item)
        {
            DetachItem(this[index]);
            base.SetItem(index, item);
            if (_associatedObject != null)
            {
                AttachItem(item, _associatedObject);
            }
        }

        protected override void RemoveItem(int index)
        {
            DetachItem(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                DetachItem(item);
            }

            base.ClearItems();
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
        }

        internal override void AttachItem(TriggerBase item, DependencyObject obj) => item.Attach(obj);

        internal override void DetachItem(TriggerBase item) => item.Detach();
    }

    public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }

        internal override void AttachItem(TriggerAction item, DependencyObject obj) => item.Attach(obj);

        internal override void DetachItem(TriggerAction item) => item.Detach();
    }
}
