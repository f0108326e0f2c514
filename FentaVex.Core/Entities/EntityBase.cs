using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FentaVex.Core.Entities
{
    /// <summary>
    /// Base of the site entities: a name and an address, with change notification so that views
    /// bound to a stored object follow its updates.
    /// </summary>
    public abstract class EntityBase : INotifyPropertyChanged
    {
        private string _name;
        private string _url;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
