/*
 * Implements INotifyPropertyChanged for view-model style classes: derived classes raise the event
 * from prepared arguments or from a property lambda, and AddDependency registers pairs so that
 * raising one property's name also raises a second name.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace LanviVex
{
    /// <summary>
    /// A base class that simplifies the implementation of INotifyPropertyChanged
    /// </summary>
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        /// <summary>
        /// <see cref="System.ComponentModel.INotifyPropertyChanged" />
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A helper function that allows to add so called dependency properties, each time the left hand side changes the right hand side will be fired, useful for VM
        /// </summary>
        /// <typeparam name="R">The left hand side's type</typeparam>
        /// <typeparam name="T">The right hand side's type</typeparam>
        /// <param name="source">The left hand side</param>
        /// <param name="target">The right hand side</param>
        protected void AddDependency<R, T>(Expression<Func<R>> source, Expression<Func<T>> target)
        {
            // The handler is attached to this object's own event and never removed, so a
            // dependency lasts for the object's lifetime. It raises the event directly rather than
            // through the virtual OnPropertyChanged, so overrides do not see dependent
            // notifications; chains such as A to B to C still work because each raise passes
            // through every handler again. Both names are worked out from the expressions on every
            // event.
            this.PropertyChanged += (s, args) =>
            {
                if (args.PropertyName == source.GetPropertyName())
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(target.GetPropertyName()));
                }
            };
        }

        /// <summary>
        /// A helper function that allows you to notify changes for properties via a lambda
        /// </summary>
        /// <typeparam name="R">The left hand side's type</typeparam>
        /// <param name="property">The left hand side</param>
        protected void OnPropertyChanged<R>(Expression<Func<R>> property)
        {
            string propertyArg = property.GetPropertyName();
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyArg);

            OnPropertyChanged(args);
        }

        /// <summary>
        /// A helper function that allows to notify changes, overridable because not everybody likes it to be a helper function havign unnecessary multiple calls
        /// </summary>
        /// <param name="args">The left hand side</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, args);
            }
        }
    }
}
