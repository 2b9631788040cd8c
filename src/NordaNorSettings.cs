/*
 * Provides property-change notification for settings objects, plus the root settings object that
 * holds the list of controller settings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHubNordaNor
{
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the event to a local means a handler removed after the null check cannot
            // cause a call on null.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the default equality comparer sees a different value, so callers
        /// can raise notifications for dependent properties. CallerMemberName fills in the property
        /// name.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    public class NordaNorPluginSettings
    {
        /// <summary>
        /// Starts as an empty list, so a new settings object never has a null Controllers.
        /// </summary>
        public List<NordaNorControllerSettings> Controllers { get; set; } = new List<NordaNorControllerSettings>();
    }
}
