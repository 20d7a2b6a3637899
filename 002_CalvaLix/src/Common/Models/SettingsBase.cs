/*
 * Base type for settings objects. Id defaults to the concrete type's full name, which is the key
 * SettingsService uses to find a stored copy. Save raises PropertyChanged with "SELF", and any
 * PropertyChanged makes SettingsService write the whole object back.
 */
using System.ComponentModel;

namespace CalvaLix.Common.Models
{
    public class SettingsBase : INotifyPropertyChanged
    {
        private string _id;

        protected SettingsBase()
        {
            Id = GetType().FullName;
        }

        public string Id
        {
            get => _id;
            set => _id = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public void Save()
        {
            OnPropertyChanged("SELF");
        }
    }
}
