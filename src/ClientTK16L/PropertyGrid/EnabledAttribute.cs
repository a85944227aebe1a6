/*
 * Enabled false makes BoldPropertyDescriptor report a property read-only and makes
 * NotifyCollectionEditor disable editing buttons for that item class.
 */
using System;

namespace ClientTK16L.PropertyGrid
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]    
    public class EnabledAttribute : Attribute
    {
        public EnabledAttribute(bool enabled)
        {            
            _enabled = enabled;
        }

        bool _enabled = true;
        public bool Enabled { get { return _enabled; } }
    }
}
