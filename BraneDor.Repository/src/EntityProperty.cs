/*
 * Pairs a reflected property with a value to assign to it; the property is fixed at construction,
 * while the value starts null and can be changed.
 */
using System.Reflection;

namespace BraneDor.Repository
{
    /// <summary>
    /// Store data from PropertyInfor and its value
    /// </summary>
    public class EntityProperty
    {
        private readonly PropertyInfo _property;
        private object _value;

        public EntityProperty(PropertyInfo property)
        {
            _property = property;
            _value = null;
        }      

        public PropertyInfo Property
        {
            get { return _property; }
        }

        /// <summary>
        /// SetEntityProperties passes this to PropertyInfo.SetValue, so it must fit the property's
        /// type.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
