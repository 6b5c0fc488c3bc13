/*
 * Plain holder of four settable strings for one label image, with no logic of its own.
 */
namespace BraneDor.Document
{
    internal class LabelImageConfig
    {

        public string Name { get; set; }

        public string BlipExtUri { get; set; }

        public string CellId { get; set; }

        public string Value { get; set; }

    }

}
