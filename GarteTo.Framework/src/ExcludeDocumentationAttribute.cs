using System;

namespace GarteTo.Framework
{
    /// <summary>
    /// Marks a member that is left out of the product documentation.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ExcludeDocumentationAttribute : Attribute
    {
    }
}
