/*
 * Pairs a property name with its order number so that ArrayList.Sort can sort them.
 */
using System;

namespace ClientTK16L.PropertyGrid
{
    public class PropertyOrderPair : IComparable
    {
        /// <summary>
        /// Get the property name for this sorting
        /// </summary>
        public string Name
	    {
            get { return _name; }
	    }

        public PropertyOrderPair(string name, int order)
        {            
            _order = order;
            _name = name;
        }

        /// <summary>
        /// A lower order sorts first, and equal orders fall back to String.Compare on the names.
        /// For example, (B,10), (A,10) and (C,5) sort as C, A, B. obj must be another
        /// PropertyOrderPair.
        /// </summary>
        public int CompareTo(Object obj)
        {
            var _order2 = ((PropertyOrderPair) obj)._order;

            if (_order2 == _order)
            {
                var _name2 = ((PropertyOrderPair) obj)._name;

                return String.Compare(_name, _name2);
            }
            if (_order2 > _order)
                return -1;
            return 1;
        }

        int _order;
        string _name;
    }
}
