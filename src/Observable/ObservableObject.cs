using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable
{
    [Serializable]
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribers such as bound views stay out of the serialized data. After deserializing,
        /// the event has no subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertiesChanged()
        {
            // A null property name signals that all properties changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Raises one event per name, in the given order.
        /// </summary>
        protected virtual void OnPropertiesChanged(params string[] propertyNames)
        {
            if (propertyNames == null || PropertyChanged == null)
                return;

            foreach (var propertyName in propertyNames)
                OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged<T0>(Expression<Func<T0>> changedProperty)
        {
            if (PropertyChanged == null)
                return;

            // Only a plain member access such as () => Name works here; any other expression
            // throws InvalidCastException.
            var propertyName = ((MemberExpression)changedProperty.Body).Member.Name;
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void SetAndNotify<T0>(ref T0 field, T0 value, Expression<Func<T0>> property)
        {
            // Reference comparison, as in ObservableList: boxed value types always count as changed.
            if (!ReferenceEquals(field, value))
            {
                field = value;
                OnPropertyChanged(property);
            }
        }
    }
}
