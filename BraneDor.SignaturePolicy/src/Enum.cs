using System.ComponentModel.DataAnnotations;

namespace BraneDor.SignaturePolicy
{
    /// <summary>
    /// Расположение метки
    /// </summary>
    public enum ESignatureLabelPosition
    {
        /// <summary>
        /// Вверху страницы
        /// </summary>
        [Display(Name = "Зверху сторінки")]
        Top,

        /// <summary>
        /// Внизу страницы
        /// </summary>
        [Display(Name = "Знизу сторінки")]
        Buttom,
    }

    /// <summary>
    /// заливка метки (фон метки)
    /// </summary>
    public enum ESignatureLabelBackground
    {
        /// <summary>
        /// заливка цветом
        /// </summary>
        [Display(Name = "Заливка")]
        Color,

        /// <summary>
        /// заливка графическим изображением
        /// </summary>
        [Display(Name = "Зображення")]
        Image,
    }

    /// <summary>
    /// форма метки
    /// </summary>
    public enum ESignatureLabelForm
    {
        /// <summary>
        /// прямоугольная форма
        /// </summary>
        [Display(Name = "Прямокутна")]
        Rectangle,

        /// <summary>
        /// округлая форма
        /// </summary>
        [Display(Name = "Округла")]
        Circle,
    }

    /// <summary>
    /// Лист (страница) документа
    /// </summary>
    public enum ESignatureLabelSheet
    {
        /// <summary>
        /// первый лист
        /// </summary>
        [Display(Name = "На першій сторінці")]
        First,
        /// <summary>
        /// последний лист
        /// </summary>
        [Display(Name = "На останній сторінці")]
        Last,
        /// <summary>
        /// страница в номере
        /// </summary>
        [Display(Name = "На сторінці")]
        Number,

        /// <summary>
        /// No page rule: the renderer's own placement.
        /// </summary>
        Custom,
    }

    /// <summary>
    /// Тип визуализации метки
    /// </summary>
    public enum ESignatureLabelType
    {
        /// <summary>
        /// средствами Office
        /// </summary>
        [Display(Name = "Текстова (Word)")]
        Office,

        /// <summary>
        /// вывод в PDF
        /// </summary>
        [Display(Name = "Графічна (PDF, Excel, Word)")]
        Pdf,
    }
}
