using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace xframe.Model
{
    /// <summary>
    /// Base Class for Entites to include property change notification to the user interface
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        #region Event

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setters can call this with no argument; CallerMemberName then supplies the property
        /// name. Nothing is raised when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
