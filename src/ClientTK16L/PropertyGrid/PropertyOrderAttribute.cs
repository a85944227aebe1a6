/*
 * Gives a property its sort key for PropertySorter; lower numbers show first, and properties
 * without it count as 0.
 */
using System;

namespace ClientTK16L.PropertyGrid
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {       
        public PropertyOrderAttribute(int order)
        {            
            _order = order;
        }

        int _order;
        public int Order
        {
            get { return _order; }
        }
    }
}
