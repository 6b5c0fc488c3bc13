using System;
using System.Windows.Markup;

namespace BrisaNex.ViewsHelpers.Converters
{
    /// <summary>
    /// The base of the converters: each is its own markup extension, so a view writes
    /// {conv:FileStateToTextConverter} without declaring it as a resource.
    /// </summary>
    public abstract class BaseConverter : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
