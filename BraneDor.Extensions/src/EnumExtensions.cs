/*
 * Turns strings and integers into enum values and reads DisplayAttribute and DescriptionAttribute
 * from enum members through reflection. Each attribute lookup finds the member by the value's
 * ToString name and takes the first attribute of the wanted kind, relying on caught exceptions
 * when something is missing. The dictionary methods fall back to the member name per value and
 * return null if the whole pass fails; the single-value methods return a default pair, whose key
 * and value are both null.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Enum 확장 메소드
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// 문자열을 enum으로 변환
    /// </summary>
    public static T StringToEnum<T>( this string value ) where T : struct
    {
        var type = typeof( T );

        // Parsing ignores case, accepts comma-separated names and numeric strings, and throws
        // ArgumentException for an unknown name or when T is not an enum.
        return ( T )System.Enum.Parse( type, value, true );
    }

    /// <summary>
    /// 숫자을 enum으로 변환
    /// </summary>
    public static T IntToEnum<T>( this int value ) where T : struct
    {
        // Only an enum type has System.Enum as its base type, so any other struct is rejected
        // below.
        var type = typeof( T );
        // Verify that the enumeration type is valid.
        if ( type.BaseType != typeof( System.Enum ) )
            throw new System.ArgumentException( "T must be a System.Enum" );

        // Use the value only if it is a defined enumeration member.
        var converted = System.Enum.ToObject( type, value );
        // IsDefined only matches a single declared value, so for a flags enum with members 1 and
        // 2, the value 3 is not defined and falls through to 0.
        if ( System.Enum.IsDefined( type, converted ) )
            return ( T )converted;

        // The fallback is the zero value even when no member with value 0 is declared.
        return ( T )System.Enum.ToObject( type, 0 );
    }

    /// <summary>
    /// Enum 전체획득
    /// </summary>
    /// <typeparam name="T">Enum</typeparam>
    public static Dictionary<string, string> GetEnumDisplayNames<T>() where T : struct
    {
        var retValue = new Dictionary<string, string>();
        try
        {
            var type = typeof( T );
            // GetValues returns one entry per member, so two names sharing a value both turn into
            // the same ToString key; the second Add then throws and the outer catch returns null.
            var vals = System.Enum.GetValues( type );

            foreach ( var val in vals )
            {
                string name;

                try
                {
                    // Display
                    var member = type.GetMember( val.ToString() );
                    // Indexing [0] throws when the member has no DisplayAttribute, which the inner
                    // catch turns into the member name; a DisplayAttribute without a Name yields a
                    // null value.
                    var displayAttribute = ( System.ComponentModel.DataAnnotations.DisplayAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DataAnnotations.DisplayAttribute ), false )[0];
                    name = displayAttribute.Name;
                }
                catch
                {
                    name = val.ToString();
                }
                retValue.Add( val.ToString(), name );
            }
        }
        catch { return null; }

        return retValue;
    }

    /// <summary>
    /// Enum Display값 획득
    /// </summary>
    /// <typeparam name="T">Enum</typeparam>
    /// <param name="value">Enum Value</param>
    public static KeyValuePair<string, string> GetEnumDisplayName<T>( this T value ) where T : struct
    {
        try
        {
            var type = typeof( T );
            var name = string.Empty;

            // A value with no declared member, such as a cast number, gives a numeric ToString, an
            // empty member array, and so the default pair.
            var member = type.GetMember( value.ToString() );
            var displayAttribute = ( System.ComponentModel.DataAnnotations.DisplayAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DataAnnotations.DisplayAttribute ), false )[0];

            name = displayAttribute.Name;
            // The key is the member name and the value the display name, e.g. (Active, "In use").
            return new KeyValuePair<string, string>( value.ToString(), name );
        }
        catch { return new KeyValuePair<string, string>(); }
    }

    /// <summary>
    /// DisplayName, Description 쌍으로 리턴 (DisplayName, Description)
    /// </summary>
    /// <typeparam name="T">Enum</typeparam>
    public static Dictionary<string, string> GetEnumDisplayNamesAndDescription<T>() where T : struct
    {
        var retValue = new Dictionary<string, string>();
        try
        {
            var type = typeof( T );
            var vals = System.Enum.GetValues( type );

            foreach ( var val in vals )
            {
                string name, description;
                try
                {
                    // Display
                    var member = type.GetMember( val.ToString() );
                    var displayAttribute = ( System.ComponentModel.DataAnnotations.DisplayAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DataAnnotations.DisplayAttribute ), false )[0];
                    name = displayAttribute.Name;

                    // Both attributes are required: if Description is missing, the catch replaces
                    // the display name too, so that entry becomes (member name, member name).
                    var descAttribute = ( System.ComponentModel.DescriptionAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false )[0];
                    description = descAttribute.Description;
                }
                catch
                {
                    name = val.ToString();
                    description = val.ToString();
                }
                // The key is the display name, so two members with the same display name make Add
                // throw and the method return null.
                retValue.Add( name, description );
            }
        }
        catch { return null; }

        return retValue;
    }

    /// <summary>
    /// Enum Description값 획득 (DisplayName, Description)
    /// </summary>
    /// <typeparam name="T">Enum</typeparam>
    /// <param name="value">Enum Value</param>
    public static KeyValuePair<string, string> GetEnumDisplayNameAndDescription<T>( this T value ) where T : struct
    {
        try
        {
            var type = typeof( T );
            var name = string.Empty;
            var description = string.Empty;

            var member = type.GetMember( value.ToString() );
            var displayAttribute = ( System.ComponentModel.DataAnnotations.DisplayAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DataAnnotations.DisplayAttribute ), false )[0];
            name = displayAttribute.Name;

            var descAttribute = ( System.ComponentModel.DescriptionAttribute )member[0].GetCustomAttributes( typeof( System.ComponentModel.DescriptionAttribute ), false )[0];
            description = descAttribute.Description;

            // Unlike GetEnumDisplayName, the key here is the display name, not the member name.
            return new KeyValuePair<string, string>( name, description );
        }
        catch { return new KeyValuePair<string, string>(); }
    }
}
