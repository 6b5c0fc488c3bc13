/*
 * Describes a label font as four string settings (name, size, style and colour) and turns them
 * into a System.Drawing.Font through GetFont.
 */
using System.Drawing;
using System.Xml.Serialization;
using BraneDor.Extensions;

namespace BraneDor.SignaturePolicy
{
    public interface ISignatureLabelFont
    {
        //Назва
        string Name { get; set; }
        //Розмір
        string Size { get; set; }
        //Стиль
        string Style { get; set; }
        //Колір
        string Color { get; set; }
        //Отримати шрифт
        Font GetFont();
    }
}
