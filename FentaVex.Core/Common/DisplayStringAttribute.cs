using System;

namespace FentaVex.Core.Common
{
    /// <summary>
    /// Names the string resource key that holds the label shown for an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayStringAttribute : Attribute
    {
        public DisplayStringAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
