/*
 * Holds the policy's signer groups in one GroupCollection. XML serialization sees that collection
 * as repeated Group elements through the groups array, and code uses it through Groups.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Linq;
    using System.Xml.Serialization;
    using BraneDor.SignaturePolicy.Collection;

    /// <summary>
    /// &lt;PolicyGroupInfo&gt;: the signer groups, one &lt;Group&gt; each.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class PolicyGroupInfo : IPolicyGroupInfo
    {
        private GroupCollection groupsField = new GroupCollection();

        [XmlElement("Group")]
        public Group[] groups
        {
            // Cast expects every item to be a Group, and the array is a new copy, so replacing its
            // slots leaves the collection unchanged.
            get { return groupsField.Cast<Group>().ToArray(); }
            set
            {
                // Setting null leaves the collection empty rather than null.
                groupsField.Clear();
                if (value != null)
                    groupsField.AddRange(value);
            }
        }

        [XmlIgnore]
        public GroupCollection Groups
        {
            get { return this.groupsField; }
            set { this.groupsField = value; }
        }
    }
}
