using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// String and sequence helpers that the BraneDor libraries call without a using.
/// </summary>
public static class StringExtensions
{
    public static bool IsNullOrEmpty( this string value )
    {
        return string.IsNullOrEmpty( value );
    }

    public static bool IsNullOrWhiteSpace( this string value )
    {
        return string.IsNullOrWhiteSpace( value );
    }

    /// <summary>
    /// True for a null sequence or one without elements.
    /// </summary>
    public static bool IsNullOrEmpty<T>( this IEnumerable<T> value )
    {
        return value == null || !value.Any();
    }

    public static byte[] FromBase64String( this string value )
    {
        return Convert.FromBase64String( value );
    }

    public static byte[] Utf8GetBytes( this string value )
    {
        return Encoding.UTF8.GetBytes( value );
    }

    public static byte[] UnicodeGetBytes( this string value )
    {
        return Encoding.Unicode.GetBytes( value );
    }

    /// <summary>
    /// Whole number of the text, 0 when it is empty or not a number.
    /// </summary>
    public static int ToInt( this string value )
    {
        int result;
        return int.TryParse( value, out result ) ? result : 0;
    }

    /// <summary>
    /// Removes the quotation marks («», “”, ") from a name such as an organisation's; null stays null.
    /// </summary>
    public static string RemoveQuotes( this string value )
    {
        if ( value == null )
            return null;

        return new string( value.Where( c => "\"«»“”„'".IndexOf( c ) < 0 ).ToArray() );
    }

    /// <summary>
    /// Joins the items, each written by the selector or by ToString when it is null.
    /// </summary>
    public static string Join<T>( this IEnumerable<T> value, string separator, Func<T, string> selector = null )
    {
        return string.Join( separator, value.Select( o => selector != null ? selector( o ) : Convert.ToString( o ) ) );
    }
}
