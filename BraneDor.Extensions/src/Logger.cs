using System;
using NLog;

/// <summary>
/// The libraries' log, written through NLog (the host's NLog.config decides where it goes).
/// </summary>
public static class Logger
{
    private static readonly NLog.Logger Log = LogManager.GetLogger( "BraneDor" );

    public static void WriteInfo( string message )
    {
        Log.Info( message );
    }

    public static void WriteError( string message )
    {
        Log.Error( message );
    }

    public static void WriteFatal( string message )
    {
        Log.Fatal( message );
    }

    public static void WriteFatalException( Exception exception )
    {
        Log.Fatal( exception, exception.Message );
    }

    public static void WriteFatalException( string message, Exception exception )
    {
        Log.Fatal( exception, message );
    }
}
