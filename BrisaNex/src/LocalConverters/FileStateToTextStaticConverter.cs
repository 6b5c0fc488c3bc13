/*
 * Exposes FileStateToTextConverter to code outside bindings through one shared instance, passing
 * no target type or parameter, which that converter ignores.
 */
using System.Globalization;
using BrisaNex.ViewsHelpers.AdditionalClasses;

namespace BrisaNex.LocalConverters
{
    public static class FileStateToTextStaticConverter
    {
        private static readonly FileStateToTextConverter Converter = new FileStateToTextConverter();

        public static string Convert(FileState fileState)
        {
            return Converter.Convert(fileState, null, null, CultureInfo.CurrentCulture).ToString();
        }
    }
}
