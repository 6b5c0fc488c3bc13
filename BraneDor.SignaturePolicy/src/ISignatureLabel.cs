using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BraneDor.SignaturePolicy.Collection;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// A visible signature stamp: where on which pages it is drawn, its background, body template
    /// and text lines.
    /// </summary>
    public interface ISignatureLabel
    {
        //Ідентифіікатор унікальний у межах одного контейнера
        string Id { get; set; }
        //Назва
        string Name { get; set; }
        //Видимий
        bool Visible { get; set; }
        //Форма
        ESignatureLabelForm Form { get; set; }
        //Сторінка
        ESignatureLabelSheet Sheet { get; set; }
        //Номер сторінки
        int SheetNumber { get; set; }
        //Номери сторінок для візуального відтворення через кому
        string SheetNumbers { get; set; }
        //Відображати порожні поля
        bool ShowEmptyText { get; set; }
        //заміняти фонова зображення
        bool ReplaceBackgroundImage { get; set; }

        /// <summary>
        /// Type and Position are enums whose values are declared elsewhere.
        /// </summary>
        ESignatureLabelType Type { get; set; }
        ESignatureLabelPosition Position { get; set; }
        //Розташування
        ISignatureLabelLocation Location { get; set; }
        //Фон
        ISignatureLabelBackground Background { get; set; }
        //Тіло
        ISignatureLabelBlock Body { get; set; }

        //Рядки
        IEnumerable<ISignatureLabelLine> Lines { get; }
        //Отримати назву списку
        string GetListName(string signerId);
        /// <summary>
        /// Overload that also takes a line name, so one signer can have a list name per line.
        /// </summary>
        string GetListName(string signerId, string lineName);

        //Функції для роботи зі списком рядків

        //Новий рядок
        ISignatureLabelLine AddNewLine();
        //Очистити список
        void ClearLines();
        //Добавити рядок
        void AddLine(ISignatureLabelLine line);
        //Добавити діапазон рядків
        void AddRangeLines(IEnumerable<ISignatureLabelLine> range);
        //Видалити рядок
        bool RemoveLine(ISignatureLabelLine line);
        //Видалити рядок по індексу
        bool RemoveLine(int index);
    }
}
