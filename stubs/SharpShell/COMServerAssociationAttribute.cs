// Stand-in for SharpShell: the association attribute, which tells the host which items an
// extension is offered for (all files, folders, or the classes it names).
using System;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles,
        Directory,
        Class
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
        {
            AssociationType = associationType;
            Associations = associations;
        }

        public AssociationType AssociationType { get; }

        /// <summary>
        /// The class names, such as Directory\Background, for AssociationType.Class.
        /// </summary>
        public string[] Associations { get; }
    }
}
