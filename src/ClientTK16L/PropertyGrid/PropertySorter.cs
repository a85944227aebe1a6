/*
 * Makes an object expandable in a PropertyGrid and returns its properties wrapped in
 * BoldPropertyDescriptor and ordered by PropertyOrderAttribute.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace ClientTK16L.PropertyGrid
{
    public class PropertySorter : ExpandableObjectConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(
                ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Properties come from TypeDescriptor using the grid's attribute filter. Each is then
            // wrapped, so every row gets the bold drawing and EnabledAttribute handling.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
		    var propertyDescriptorCollection = new PropertyDescriptorCollection(null);
            for (int i = 0; i < pdc.Count; i++)
            {
                propertyDescriptorCollection.Add(new BoldPropertyDescriptor(pdc[i]));
            }
		    var arrayList = new ArrayList();

            foreach (BoldPropertyDescriptor pd in propertyDescriptorCollection)
            {
                Attribute attr = pd.Attributes[typeof(PropertyOrderAttribute)];
                if (attr != null)
                {
                    var poa = (PropertyOrderAttribute)attr;                    
                    arrayList.Add(new PropertyOrderPair(pd.Name, poa.Order));
                }
                else
                {
                    // Properties without PropertyOrder get 0, so they come before the ordered
                    // ones, whose orders here start at 10.
                    arrayList.Add(new PropertyOrderPair(pd.Name, 0));
                }
            }
            arrayList.Sort();
            var arrayList1 = new ArrayList();
            foreach (PropertyOrderPair pop in arrayList)
            {
                arrayList1.Add(pop.Name);
            }
            // Sorting by a name array puts the named properties in exactly that order. Every
            // property is named here, so the sorted pair list alone decides the final order.
            return propertyDescriptorCollection.Sort((string[])arrayList1.ToArray(typeof(string)));
        }
    }
}
