/*
 * Marker attribute, carrying no data, that may be placed once on a property to tag it as a process
 * parameter.
 */
using System;

namespace Lanbenia
{
    [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
    internal sealed class ProcessParameterAttribute : Attribute
    {
        public ProcessParameterAttribute() : base()
        {
        }
    }
}
