using Prism.Mvvm;

namespace FentaVex.Mobile.Models
{
    /// <summary>
    /// A genre of an advanced filter: null is no constraint, true includes it, false excludes it.
    /// </summary>
    public class SelectableGenre : BindableBase
    {
        private bool? _isSelected;

        public int Id { get; set; }
        public string Name { get; set; }

        public bool? IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        /// <summary>
        /// Each tap moves on: none, included, excluded, none again.
        /// </summary>
        public void NextSelectionStatus()
        {
            IsSelected = IsSelected == null ? true : IsSelected == true ? false : (bool?)null;
        }
    }
}
