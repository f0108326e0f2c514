namespace FentaVex.Mobile.Models
{
    /// <summary>
    /// One choice of a picker: the value sent to the site and the text shown.
    /// </summary>
    public class SelectOption
    {
        public SelectOption(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; }
        public string Name { get; }
    }
}
