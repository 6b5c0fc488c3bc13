using System.IO;

/// <summary>
/// Stream helpers.
/// </summary>
public static class StreamExtensions
{
    /// <summary>
    /// Writes the whole array at the current position.
    /// </summary>
    public static void Write( this Stream stream, byte[] data )
    {
        stream.Write( data, 0, data.Length );
    }

    /// <summary>
    /// Reads from the current position to the end.
    /// </summary>
    public static byte[] ReadAllBytes( this Stream stream )
    {
        using ( var memory = new MemoryStream() )
        {
            stream.CopyTo( memory );
            return memory.ToArray();
        }
    }
}
