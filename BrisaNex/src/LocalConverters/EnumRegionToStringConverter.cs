/*
 * Turns a Region value into its display text for one-way WPF bindings. The incoming value is
 * turned into a string and parsed back into Region, so both a boxed enum value and its name work.
 * Each listed member then picks a resource string, and None is wrapped in parentheses to mark that
 * nothing was chosen. Writing back to the source is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrisaNex.Infrastructure.GeneratingKey;
using BrisaNex.Properties;
using BrisaNex.ViewsHelpers.Converters;

namespace BrisaNex.LocalConverters
{
    public class EnumRegionToStringConverter : BaseConverter, IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty for null input and for any Region member that no case below lists.
            var res = string.Empty;

            if (value != null)
            {
                // Enum.Parse goes through ToString, so a boxed Region, its name or a numeric
                // string all parse. A name that is not a Region member throws ArgumentException
                // rather than giving empty text, while an undefined number parses but matches no
                // case and gives empty text.
                var region = (Region)Enum.Parse(typeof(Region), value.ToString());

                // Each member reads the resource property of the same name, so a new Region member
                // needs both a resource entry and a case here; without them it shows as empty
                // text.
                switch (region)
                {
                    case Region.None:
                        // Example: if NotChose held the text T, the result is (T), so the unset
                        // choice reads differently from a real region name.
                        res = string.Format("({0})", Resources.NotChose);
                        break;
                    case Region.AK:
                        res = Resources.AK;
                        break;
                    case Region.AB:
                        res = Resources.AB;
                        break;
                    case Region.AC:
                        res = Resources.AC;
                        break;
                    case Region.AE:
                        res = Resources.AE;
                        break;
                    case Region.AH:
                        res = Resources.AH;
                        break;
                    case Region.AM:
                        res = Resources.AM;
                        break;
                    case Region.AO:
                        res = Resources.AO;
                        break;
                    case Region.AP:
                        res = Resources.AP;
                        break;
                    case Region.AT:
                        res = Resources.AT;
                        break;
                    case Region.AA:
                        res = Resources.AA;
                        break;
                    case Region.AI:
                        res = Resources.AI;
                        break;
                    case Region.BA:
                        res = Resources.BA;
                        break;
                    case Region.BB:
                        res = Resources.BB;
                        break;
                    case Region.BC:
                        res = Resources.BC;
                        break;
                    case Region.BE:
                        res = Resources.BE;
                        break;
                    case Region.BH:
                        res = Resources.BH;
                        break;
                    case Region.BI:
                        res = Resources.BI;
                        break;
                    case Region.BK:
                        res = Resources.BK;
                        break;
                    case Region.CH:
                        res = Resources.CH;
                        break;
                    case Region.BM:
                        res = Resources.BM;
                        break;
                    case Region.BO:
                        res = Resources.BO;
                        break;
                    case Region.AX:
                        res = Resources.AX;
                        break;
                    case Region.BT:
                        res = Resources.BT;
                        break;
                    case Region.BX:
                        res = Resources.BX;
                        break;
                    case Region.CA:
                        res = Resources.CA;
                        break;
                    case Region.СВ:
                        res = Resources.CB;
                        break;
                    case Region.CE:
                        res = Resources.CE;
                        break;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns DependencyProperty.UnsetValue, so a binding that tries to convert back sets
        /// nothing on the source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
        #endregion
    }
}
