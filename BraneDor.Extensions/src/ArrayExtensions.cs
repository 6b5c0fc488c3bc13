using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Byte 배열 확장 메소드
/// </summary>
public static class ArrayExtensions
{
    /// <summary>
    /// 이진 배열을 Base64 문자열로 변경
    /// </summary>
    public static string ToBase64String( this byte[] data )
    {
        return System.Convert.ToBase64String( data );
    }

    /// <summary>
    /// 해쉬코드 생성
    /// </summary>
    public static byte[] GetHash( this byte[] value )
    {
        // Produces the 32-byte SHA-256 digest; GetHashManaged computes the same digest with the
        // managed implementation.
        using ( var sha256 = new SHA256CryptoServiceProvider() )
        {
            return sha256.ComputeHash( value );
        }
    }

    /// <summary>
    /// 해쉬코드 생성
    /// </summary>
    public static byte[] GetHash( this Stream value )
    {
        using ( var sha256 = new SHA256CryptoServiceProvider() )
        {
            // Reads from the stream's current position to its end and leaves it there, so rewind
            // before reusing the stream.
            return sha256.ComputeHash( value );
        }
    }

    /// <summary>
    /// 해쉬코드 생성
    /// </summary>
    public static byte[] GetHashManaged( this byte[] value )
    {
        using ( var sha256 = new SHA256Managed() )
        {
            return sha256.ComputeHash( value );
        }
    }

    /// <summary>
    /// 바이트 배열을 16진수 문자열로 변경
    /// </summary>
    public static string ConvertByteTotHexStr( this IEnumerable<byte> data, bool toUpper = true )
    {
        if ( data == null )
            throw new System.ArgumentNullException();

        var retValue = new StringBuilder();

        // Each byte becomes two hex digits, e.g. {0x0A, 0xFF} gives "0AFF", or "0aff" when toUpper
        // is false; an empty sequence gives "".
        data.ToList().ForEach( b => retValue.Append( b.ToString( toUpper ? "X2" : "x2" ) ) );

        return retValue.ToString();
    }

    /// <summary>
    /// byte[]를 유니코드 문자열을 변경 합니다.
    /// </summary>
    public static string UnicodeGetString(this byte[] data)
    {
        return System.Text.Encoding.Unicode.GetString(data);
    }

    /// <summary>
    /// byte[]를 UTF8문자열로 변경합니다.
    /// </summary>
    public static string Utf8GetString(this byte[] data)
    {
        return System.Text.Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// 두 바이트 배열의 내용을 비교 합니다.
    /// </summary>
    /// <param name="value">원본 데이터</param>
    /// <param name="equalData">비교 데이터</param>
    /// <returns></returns>
    public static bool Equal(this IEnumerable<byte> value, IEnumerable<byte> equalData)
    {
        // True only for equal length and the same bytes in the same order; a null argument throws.
        return value.SequenceEqual(equalData);
    }
}
