using System;
using System.Collections.Concurrent;

namespace ObreRo.Droid.RefitInternalGenerated
{
    /// <summary>
    /// The linker recognises this marker by its name and keeps marked code from being stripped when
    /// the app is trimmed.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
    internal sealed class PreserveAttribute : System.Attribute
    {
        //
        // Summary:
        //     Whether to preserve all members
        public bool AllMembers;
        //
        // Summary:
        //     Whether to preserve a type when referenced conditionally
        public bool Conditional;
    }
}
