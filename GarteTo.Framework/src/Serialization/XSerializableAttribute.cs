using System;

namespace GarteTo.Framework.Serialization
{
    /// <summary>
    /// Marks a property that <see cref="XSerializationManager"/> writes and reads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class XSerializableAttribute : Attribute
    {
    }
}
