using System;

namespace GarteTo.Framework.Licensing
{
    /// <summary>
    /// Names the licence option that a licensed component needs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class LicenseOptionAttribute : Attribute
    {
        public LicenseOptionAttribute(string option)
        {
            Option = option;
        }

        public string Option { get; private set; }
    }
}
