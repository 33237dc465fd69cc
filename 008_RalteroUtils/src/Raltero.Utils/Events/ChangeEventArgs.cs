/*
 * Event-argument types for change notifications. One carries an item change: the kind of change,
 * the new item and the previous item, plus a key in the keyed variant. Another carries a changed
 * property, another a property key with its value, and the last a single value. Each type takes
 * all its data through its constructor and stores it through protected or private setters, so the
 * values are fixed once the object is built.
 */
using System;

namespace Raltero.Utils.Events
{
    [Serializable]
    public class ItemChangeEventArgs<TItemType> : EventArgs
    {
        private ItemChangeEventType eventType;

        private TItemType item;

        private TItemType oldItem;

        /// <summary>
        /// Each argument goes through its protected setter, so a subclass that overrides nothing
        /// still gets all three fields stored.
        /// </summary>
        public ItemChangeEventArgs(ItemChangeEventType itemChangeEventType, TItemType item, TItemType oldItem)
        {
            ItemChangeEventType = itemChangeEventType;
            Item = item;
            OldItem = oldItem;
        }

        protected ItemChangeEventType ItemChangeEventType
        {
            set
            {
                eventType = value;
            }
        }

        protected TItemType Item
        {
            set
            {
                item = value;
            }
        }

        protected TItemType OldItem
        {
            set
            {
                oldItem = value;
            }
        }
    }

    public class ItemChangeEventArgs<TKeyType, TItemType> : ItemChangeEventArgs<TItemType>
    {
        private TKeyType key;

        /// <summary>
        /// The base constructor runs first and stores the change kind, item and old item, so this
        /// body only has to record the key.
        /// </summary>
        public ItemChangeEventArgs(ItemChangeEventType itemChangeEventType, TKeyType key, TItemType item, TItemType oldItem) : base(itemChangeEventType, item, oldItem)
        {
            Key = key;
        }

        protected TKeyType Key
        {
            set
            {
                key = value;
            }
        }
    }

    public class PropertyChangedEventArgs<T> : EventArgs
    {
        private T property;

        public PropertyChangedEventArgs(T property)
        {
            Property = property;
        }

        private T Property
        {
            set
            {
                property = value;
            }
        }
    }

    public class PropertyValueChangedEventArgs<TKeyType, TValueType> : EventArgs
    {
        private TKeyType property;

        /// <summary>
        /// The property key and its value are set together here; afterwards both are read-only to
        /// callers because their setters are private.
        /// </summary>
        public PropertyValueChangedEventArgs(TKeyType property, TValueType propertyValue)
        {
            Property = property;
            Value = propertyValue;
        }

        public TKeyType Property
        {
            get
            {
                return property;
            }
            private set
            {
                property = value;
            }
        }

        public TValueType Value { get; private set; }
    }

    /// <summary>
    /// Holds one value with no key; the private setter means it can only be given through the
    /// constructor.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
