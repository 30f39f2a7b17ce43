/*
 * A List<T> that also implements INotifyPropertyChanged. Adding or removing items raises nothing
 * by itself; events come only from the protected helpers, which derived types call to report
 * changes to their own properties, by name or by a lambda such as () => Name.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Observable
{
  [Serializable]
  public class ObservableList<T> : List<T>, INotifyPropertyChanged
  {
    /// <summary>
    /// The attribute targets the compiler-made backing field, so subscribed handlers are left out
    /// when the list is serialized.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertiesChanged()
    {
      if (PropertyChanged != null)
      {
        // A null property name tells bindings that every property may have changed.
        PropertyChanged(this, new PropertyChangedEventArgs(null));
      }
    }

    protected virtual void OnPropertiesChanged(params string[] propertyNames)
    {
      if (propertyNames == null ||
          PropertyChanged == null)
        return;

      for (var i = 0; i < propertyNames.Length; i++)
        OnPropertyChanged(propertyNames[i]);
    }

    protected virtual void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    protected virtual void OnPropertyChanged<T0>(Expression<Func<T0>> changedProperty)
    {
      if (PropertyChanged == null)
        return;

      // This cast assumes the lambda body is a plain member access, such as () => Title; any other
      // body throws InvalidCastException.
      var propertyName = ((MemberExpression)changedProperty.Body).Member.Name;
      PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void SetAndNotify<T0>(ref T0 field, T0 value, Expression<Func<T0>> property)
    {
      if (!ReferenceEquals(field, value))
      {
        field = value;
        OnPropertyChanged(property);
      }
    }
  }
}
