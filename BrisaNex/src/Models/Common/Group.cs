/*
 * A selectable named category holding a sequence of key/value items; Category and Items raise no
 * change notification, so replacing them does not refresh bound views.
 */
using System.Collections.Generic;
using BrisaNex.Infrastructure;

namespace BrisaNex.Models.Common
{
    public class Group : ObservableItem
    {
        #region Constructors
        public Group(string category, IEnumerable<GroupItemBase> items)
        {
            Category = category;
            Items = items;
        }
        #endregion

        #region Properties
        public string Category { get; set; }

        public IEnumerable<GroupItemBase> Items { get; set; }
        #endregion
    }
}
