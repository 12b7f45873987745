/*
 * Declares the assembly attribute that lets this code reach non-public members of the named
 * assemblies.
 */
using System;

// Allows access to internal members
namespace System.Runtime.CompilerServices
{
#pragma warning disable 436
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
