/*
 * Registers dependency properties from the owner and value types, with an optional default and a
 * change handler picked from the owner instance: no arguments, the new value, the old and new
 * values, and for collection values a handler of the collection's own change events.
 */
using System;
using System.Collections.Specialized;
using System.Windows;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// Every overload registers the given name with TValue as the property type and TOwner as the
    /// owner. The usual WPF rule holds: registering the same name twice for one owner throws.
    /// </summary>
    public static class DO
    {
        /// <summary>
        /// Without a handler, the default falls back to default(TValue), which is null for
        /// reference types.
        /// </summary>
        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, TValue defaultValue = default(TValue))
            where TOwner : DependencyObject
        {
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(defaultValue));
        }

        /// <summary>
        /// changed(o) is evaluated on every change, so the action to run is fetched from the
        /// instance each time.
        /// </summary>
        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, TValue defaultValue, Func<TOwner, Action> changed)
            where TOwner : DependencyObject
        {
            return Register<TOwner, TValue>(name, defaultValue, (o, e) => changed(o)());
        }

        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, TValue defaultValue, Func<TOwner, Action<TValue>> changed)
            where TOwner : DependencyObject
        {
            return Register<TOwner, TValue>(name, defaultValue, (o, e) => changed(o)((TValue)e.NewValue));
        }

        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, TValue defaultValue, Func<TOwner, Action<TValue, TValue>> changed)
            where TOwner : DependencyObject
        {
            return Register<TOwner, TValue>(name, defaultValue, (o, e) => changed(o)((TValue)e.OldValue, (TValue)e.NewValue));
        }

        public static DependencyProperty DependencyPropertyRegister<TOwner, TValue>(string name, TValue defaultValue, Func<TOwner, Action<TValue>> changed,
            Func<TOwner, NotifyCollectionChangedEventHandler> collectionChanged)
            where TOwner : DependencyObject
        {
            return Register<TOwner, TValue>(name, defaultValue, (o, e) =>
            {
                // The handler is fetched once and used for both removal and addition, so removal
                // only works if the factory returns a delegate equal to the one added before, as
                // method-group delegates on the same instance are.
                var handler = collectionChanged(o);
                var oldCollection = e.OldValue as INotifyCollectionChanged;
                var newCollection = e.NewValue as INotifyCollectionChanged;

                // Only the current value stays subscribed; values that do not implement
                // INotifyCollectionChanged are skipped.
                if (oldCollection != null)
                {
                    oldCollection.CollectionChanged -= handler;
                }
                if (newCollection != null)
                {
                    newCollection.CollectionChanged += handler;
                }
                changed(o)((TValue)e.NewValue);
            });
        }

        /// <summary>
        /// All overloads that take a handler share this method, which adapts the typed callback by
        /// casting d to TOwner.
        /// </summary>
        private static DependencyProperty Register<TOwner, TValue>(string name, TValue defaultValue, Action<TOwner, DependencyPropertyChangedEventArgs> changed)
            where TOwner : DependencyObject
        {
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner),
                new PropertyMetadata(defaultValue, (d, e) => changed((TOwner)d, e)));
        }
    }
}
