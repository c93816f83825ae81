using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using NorsaLia.Services;

using Xamarin.Forms;

namespace NorsaLia.ViewModels
{
    /// <summary>
    /// Property change notification, the busy state that the pages bind, and the online store
    /// that App registers.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets the online store registered with the DependencyService.
        /// </summary>
        public IOnlineStore OnlineStore => DependencyService.Get<IOnlineStore>();

        /// <summary>
        /// <see cref="IsBusy"/>
        /// </summary>
        private bool isBusy = false;
        /// <summary>
        /// Gets or sets information about if a load is running.
        /// </summary>
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        #endregion

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
