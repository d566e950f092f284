/*
 * Base for view models that raises PropertyChanged and reuses one PropertyChangedEventArgs per
 * property name.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EvviVio.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, PropertyChangedEventArgs> _cacheEventArgs;

        protected ViewModelBase()
        {
            _cacheEventArgs = new Dictionary<string, PropertyChangedEventArgs>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventArgs args;
            // The name is a dictionary key, so it must not be null; a notification for all
            // properties has to use the args overload.
            if (!_cacheEventArgs.TryGetValue(propertyName, out args))
            {
                args = new PropertyChangedEventArgs(propertyName);
                _cacheEventArgs.Add(propertyName, args);
            }
            OnPropertyChanged(args);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Copying the handler first avoids calling null if the last subscriber leaves between
            // the check and the call.
            var handle = PropertyChanged;
            if (handle != null)
            {
                handle(this, args);
            }
        }
    }
}
