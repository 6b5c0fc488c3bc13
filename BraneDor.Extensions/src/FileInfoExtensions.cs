using System.IO;

/// <summary>
/// FileInfo 확장
/// </summary>
public static class FileInfoExtensions
{
    /// <summary>
    /// 파일의 바이트 배열 획득
    /// </summary>
    /// <param name="file">파일 정보 객체</param>
    /// <returns>바이트 배열</returns>
    public static byte[] ReadAllBytes( this FileInfo file )
    {
        // A missing file gives null rather than an exception, so callers must check the result.
        return file.Exists ? File.ReadAllBytes( file.FullName ) : null;
    }

    /// <summary>
    /// 파일에 바이트 배열을 기록
    /// </summary>
    /// <param name="fileInfo">파일 정보 객체</param>
    /// <param name="data">바이트 배열</param>
    public static void WriteAllBytes( this FileInfo fileInfo, byte[] data )
    {
        // Creates the file or overwrites an existing one.
        File.WriteAllBytes( fileInfo.FullName, data );
    }
}
