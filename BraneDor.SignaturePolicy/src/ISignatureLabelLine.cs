using System.Drawing;
using System.Xml.Serialization;
using BraneDor.Extensions;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// One stamp text line, offset inside the stamp and drawn with its own font.
    /// </summary>
    public interface ISignatureLabelLine
    {
        //Ідентфікатор унікальний  в межах обєкту
        string Name { get; set; }
        //Текст (для типу "Текст" по часу підпису) або маска для к.е.п.
        string Template { get; set; }
        /// <summary>
        /// Offsets of the line inside the stamp area.
        /// </summary>
        int IndentX { get; set; }
        int IndentY { get; set; }
        /// <summary>
        /// Alignment is stored as text; StringAlignment is the parsed read-only form used when
        /// drawing.
        /// </summary>
        string Alignment { get; set; }
        //Шрифт
        ISignatureLabelFont Font { get; set; }
        //Вирівнювання тексту
        StringAlignment StringAlignment { get; }
    }
}
