/*
 * Declares an internal, sealed attribute with no members that can be applied to any target.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    [System.AttributeUsage(AttributeTargets.All)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
