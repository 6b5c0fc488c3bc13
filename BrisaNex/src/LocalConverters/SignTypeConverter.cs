/*
 * Produces the display name of a signature type for bindings and code. The binding converter
 * accepts either a bool, where true means an outer signature and false an inner one, or a
 * SignTypeEnum member, whose texts come from resources; anything else yields empty text.
 * SignTypeStaticConverter routes its bool overload through a shared converter instance but maps
 * SignTypeEnum with its own fixed strings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Models.SigningFiles;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
    public class SignTypeConverter : BaseConverter, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Fixed reference value: a bool input equal to it is an outer signature, so true gives
            // OuterSign and false gives InnerSign.
            bool isOuterNotInner = true;
            var res = string.Empty;

            if (value != null)
            {
                if (value is bool)
                {
                    var isOuter = (bool)value;
                    if (isOuter == isOuterNotInner)
                    {
                        res = Resources.OuterSign;
                    }
                    else
                    {
                        res = Resources.InnerSign;
                    }
                }

                if (value is SignTypeEnum)
                {
                    switch ((SignTypeEnum)value)
                    {
                        case SignTypeEnum.Outer:
                            res = Resources.OuterSign;
                            break;
                        case SignTypeEnum.Inner:
                            res = Resources.InnerSign;
                            break;
                        case SignTypeEnum.Asics:
                            // Both container kinds share the literal prefix Asic, followed by the
                            // resource text for the kind.
                            res = "Asic " + Resources.SignAsics;
                            break;
                        case SignTypeEnum.Asice:
                            res = "Asic " + Resources.SignAsice;
                            break;
                        case SignTypeEnum.Xml:
                            res = "XAdES";
                            break;
                        // The combined Outer and Inner flags form a value of their own and give
                        // empty text, as do members that no case lists.
                        case SignTypeEnum.Outer | SignTypeEnum.Inner:
                            res = "";
                            break;
                    }
                }
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class SignTypeStaticConverter
    {
        private static readonly SignTypeConverter Converter = new SignTypeConverter();

        public static string Convert(bool fileState)
        {
            return Converter.Convert(fileState, null, null, CultureInfo.CurrentCulture).ToString();
        }

        public static string Convert(SignTypeEnum signType)
        {
            // These literals bypass the resource file, so this overload does not follow the
            // resource culture and its texts differ from those of the binding converter.
            switch (signType)
            {
                case SignTypeEnum.Inner:
                    return "Внутрішній";
                case SignTypeEnum.Outer:
                    return "Зовнішній";
                case SignTypeEnum.Asics:
                    return "Asics";
                case SignTypeEnum.Asice:
                    return "Asice";
                case SignTypeEnum.Xml:
                    return "XAdES";
                default:
                    return "";
            }
        }
    }
}
