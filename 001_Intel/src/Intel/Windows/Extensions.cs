/*
 * Helpers for dispatcher-bound objects: dependency property access and calls that run on the
 * object's own thread (directly when already there, else through its dispatcher), and AddRange
 * for collections.
 */
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows
{
    /// <summary>
    /// Each helper runs work on the object's dispatcher thread. It calls directly when the caller
    /// is already there and marshals otherwise. The Invoke forms block until the work is done; the
    /// BeginInvoke forms return at once when off-thread.
    /// </summary>
    public static class Extensions
    {
        public static object GetValueThreadSafe(this DependencyObject obj, DependencyProperty property)
        {
            if (obj.CheckAccess())
            {
                return obj.GetValue(property);
            }
            // Blocks the calling thread until the dispatcher thread has read the value, which
            // comes back as object.
            return obj.Dispatcher.Invoke(new Func<object>(() => obj.GetValue(property)));
        }

        public static void SetValueThreadSafe(this DependencyObject obj, DependencyProperty property, object value)
        {
            obj.CheckAndInvoke(() => obj.SetValue(property, value));
        }

        public static void CheckAndInvoke(this DispatcherObject obj, Action action)
        {
            obj.Dispatcher.CheckAndInvoke(action);
        }

        public static void CheckAndBeginInvoke(this DispatcherObject obj, Action action)
        {
            obj.Dispatcher.CheckAndBeginInvoke(action);
        }

        public static void CheckAndInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.Invoke(action);
            }
        }

        public static void CheckAndBeginInvoke(this Dispatcher dispatcher, Action action)
        {
            // On the dispatcher's own thread the action runs synchronously. So whether it has
            // finished when this returns depends on which thread called.
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Each item goes through Add, so a collection that notifies on change notifies once per
        /// item. If Add throws partway, the earlier items stay added.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
