/*
 * Lets derived items assign a backing field and raise PropertyChanged only when the value really
 * changes, naming the property either by string or by a lambda.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Cyvira.Infrastructure
{
    /// <summary>
    /// Base for items that raise PropertyChanged when a field is set to a new value.
    /// </summary>
    [DataContract]
    public abstract class ItemWithNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Takes the name from the lambda's member, so () =&gt; Name raises for "Name"; a body that
        /// is not a plain member access fails the cast.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> property)
        {
            return SetField(ref field, value, ((MemberExpression)property.Body).Member.Name);
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
