/*
 * A selectable key/value entry whose value is kept as an untyped object, used as the items of
 * Group.
 */
using BrisaNex.Infrastructure;

namespace BrisaNex.Models.Common
{
    public class GroupItemBase : ObservableItem
    {
        public string Key { get; set; }

        public object Value { get; set; }


        public GroupItemBase(string key, object value)
        {
            Key = key;
            Value = value;
        }

    }
}
