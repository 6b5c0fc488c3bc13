/*
 * Converts objects to and from XML with XmlSerializer. The three Deserialize overloads (string,
 * byte array, file) all read through an XmlReader built by CreateReaderSettings, so a document
 * type declaration is skipped and no external resource is fetched. Serialize writes either
 * straight to a file or to a string through EncodingStringWriter, whose Encoding (UTF-8 by
 * default) is the one the XML declaration names.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// Serialize\Deserialize 확장 메소드
/// </summary>
public static class ClassExtensions
{
    /// <summary>
    /// 외부 엔티티를 해석하지 않는 XmlReader 설정
    /// </summary>
    private static XmlReaderSettings CreateReaderSettings()
    {
        // DtdProcessing.Ignore drops a DOCTYPE instead of throwing, a null XmlResolver stops any
        // external reference from being resolved, and CheckCharacters false lets characters
        // outside the XML character range pass without an exception.
        return new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null,
            CheckCharacters = false
        };
    }

    /// <summary>
    /// 문자열로 부터 객체 생성
    /// </summary>
    /// <typeparam name="T">바인딩할 클래스의 타입</typeparam>
    public static T Deserialize<T>( this string value ) where T : class
    {
        var serializer = new XmlSerializer( typeof( T ) );
        using ( var reader = new StringReader( value ) )
        using ( var xmlReader = XmlReader.Create( reader, CreateReaderSettings() ) )
        {
            return ( T )serializer.Deserialize( xmlReader );
        }
    }

    /// <summary>
    /// 문자열로 부터 객체 생성
    /// </summary>
    /// <typeparam name="T">바인딩할 클래스의 타입</typeparam>
    public static T Deserialize<T>( this byte[] value, Encoding encoding = null ) where T : class
    {
        var serializer = new XmlSerializer( typeof( T ) );

        // default 는 UTF-8
        encoding = encoding ?? Encoding.UTF8;

        // The bytes are decoded to a string before parsing, so the encoding argument decides how
        // they are read, not any encoding named in the document's own declaration.
        using ( var reader = new StringReader( encoding.GetString( value ) ) )
        using ( var xmlReader = XmlReader.Create( reader, CreateReaderSettings() ) )
        {
            return ( T )serializer.Deserialize( xmlReader );
        }
    }

    /// <summary>
    /// 파일로부터 객체 생성
    /// </summary>
    /// <typeparam name="T">바인딩할 클래스의 타입</typeparam>
    public static T Deserialize<T>( this FileInfo value ) where T : class
    {
        // The explicit check raises FileNotFoundException with the full path as its message before
        // any serializer is built.
        if ( !value.Exists )
            throw new FileNotFoundException( value.FullName );

        var serializer = new XmlSerializer( typeof( T ) );

        // Reading from the raw stream lets the XmlReader detect the encoding from a byte order
        // mark or the XML declaration, unlike the byte array overload.
        using ( var fileStream = value.OpenRead() )
        using ( var xmlReader = XmlReader.Create( fileStream, CreateReaderSettings() ) )
        {
            return ( T )serializer.Deserialize( xmlReader );
        }
    }

    /// <summary>
    /// 객체를 파일로 저장
    /// </summary>
    public static void Serialize<T>( this FileInfo value, T type, XmlSerializerNamespaces namespaces = null ) where T : class
    {
        // Create makes a new file or truncates an existing one before serializing, so if
        // serialization throws, the file is left empty or partial.
        using ( var fileStream = value.Create() )
        {
            var serializer = new XmlSerializer( typeof( T ) );
            // Set XmlSerializerNamespaces
            if ( namespaces != null )
                serializer.Serialize( fileStream, type, namespaces );
            else
                serializer.Serialize( fileStream, type );
        }
    }

    /// <summary>
    /// 객체를 xml로 변환
    /// </summary>
    public static string Serialize( this object value, Encoding encoding = null, XmlSerializerNamespaces namespaces = null )
    {
        // The runtime type is used, so a derived object is written with its own type's root; a
        // null value throws NullReferenceException here.
        var serializer = new XmlSerializer( value.GetType() );

        // default 는 UTF-8
        encoding = encoding ?? Encoding.UTF8;

        // A plain StringWriter reports UTF-16, so the XML declaration would say utf-16; this
        // writer makes it name the chosen encoding instead.
        using ( var stream = new EncodingStringWriter( encoding ) )
        {
            // Entitize writes newline characters as character references so a reading parser does
            // not normalize them away; Indent formats elements on separate lines.
            var wSettings = new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Entitize,
                Indent = true
            };
            using ( var xtw = XmlWriter.Create( stream, wSettings ) )
            {
                // Set XmlSerializerNamespaces
                if ( namespaces != null )
                    serializer.Serialize( xtw, value, namespaces );
                else
                    serializer.Serialize( xtw, value );

                return stream.ToString();
            }
        }
    }

    /// <summary>
    /// 지정한 Encoding을 Encoding 속성으로 반환하는 StringWriter
    /// </summary>
    public class EncodingStringWriter : StringWriter
    {
        private readonly Encoding _encoding;

        public EncodingStringWriter( Encoding encoding ) { _encoding = encoding; }

        /// <summary>
        /// Only the reported encoding changes; the buffered text is still an ordinary .NET string.
        /// </summary>
        public override Encoding Encoding { get { return _encoding; } }
    }
}
