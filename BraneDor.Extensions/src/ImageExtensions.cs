/*
 * Helpers for GDI+ images: detecting the encoded format, measuring physical size in millimetres,
 * handing a Bitmap to WPF, and two pixel transforms. ToSquareImage and ToTransparentImage both
 * read the source format first, build a new bitmap, then re-encode it through ChangeImageFormat so
 * the result comes back in that format, or as PNG when GDI+ has no encoder for it. The wpf alias
 * reaches Int32Rect in the WPF assembly.
 */
extern alias wpf;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

public static class ImageExtensions
{
    /// <summary>
    /// Releases the GDI bitmap handle that GetHbitmap allocates, which the garbage collector does
    /// not free.
    /// </summary>
    [DllImport( "gdi32.dll" )]
    [return: MarshalAs( UnmanagedType.Bool )]
    private static extern bool DeleteObject( IntPtr hObject );

    /// <summary>
    /// 이미지 포맷을 구한다.
    /// </summary>
    /// <param name="img">bitmap 객체</param>
    /// <returns>이미지 형식 반환</returns>
    public static ImageFormat GetImageFormat( this Image img )
    {
        // Each known format is checked in turn; a RawFormat matching none of them is reported as
        // Wmf.
        if ( img.RawFormat.Equals( ImageFormat.Png ) )
            return ( ImageFormat.Png );

        if ( img.RawFormat.Equals( ImageFormat.Jpeg ) )
            return ( ImageFormat.Jpeg );

        if ( img.RawFormat.Equals( ImageFormat.Bmp ) )
            return ( ImageFormat.Bmp );

        if ( img.RawFormat.Equals( ImageFormat.Gif ) )
            return ( ImageFormat.Gif );

        if ( img.RawFormat.Equals( ImageFormat.Emf ) )
            return ( ImageFormat.Emf );

        if ( img.RawFormat.Equals( ImageFormat.Exif ) )
            return ( ImageFormat.Exif );

        if ( img.RawFormat.Equals( ImageFormat.Icon ) )
            return ( ImageFormat.Icon );

        if ( img.RawFormat.Equals( ImageFormat.MemoryBmp ) )
            return ( ImageFormat.MemoryBmp );

        return img.RawFormat.Equals( ImageFormat.Tiff ) ? ImageFormat.Tiff : ImageFormat.Wmf;
    }

    /// <summary>
    /// 이미지의 크기를 mm 단위로 리턴합니다.
    /// </summary>
    /// <param name="img">이미지</param>
    /// <returns>이미지의 크기(단위 - mm</returns>
    public static Size GetSizeMM( this Image img )
    {
        if ( img == null )
            return new Size( 0, 0 );

        // Pixels over dots per inch times 25.4 gives millimetres: 300 px at 96 dpi is 79.375,
        // rounded to 79; a zero resolution gives infinity and Convert.ToInt32 throws
        // OverflowException.
        var calWidth = Convert.ToDouble( ( img.Width * 25.4 ) / img.HorizontalResolution );
        var width = Convert.ToInt32( calWidth );

        var calHeight = Convert.ToDouble( ( img.Height * 25.4 ) / img.VerticalResolution );
        var height = Convert.ToInt32( calHeight );

        return new Size( width, height );
    }

    /// <summary>
    /// Bitmap을 BitmapSource로 변환
    /// </summary>
    public static BitmapSource BitmapToBitmapSource( this Bitmap source )
    {
        // The handle is released in finally after WPF has built its bitmap from it, so it is freed
        // even when the conversion throws.
        var hBitmap = source.GetHbitmap();
        try
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap( hBitmap,
                IntPtr.Zero, wpf::System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions() );
        }
        finally
        {
            DeleteObject( hBitmap );
        }
    }

    /// <summary>
    /// 이미지를 정사각형으로 만드는 메소드
    /// </summary>
    /// <param name="img">이미지</param>
    /// <returns>정사각형 이미지</returns>
    public static Bitmap ToSquareImage( this Bitmap img )
    {
        var format = GetImageFormat( img );

        // The side is the longer edge: a 200x100 image becomes 200x200 and is drawn at (0, 50),
        // leaving equal transparent bands above and below.
        var max = Math.Max( img.Height, img.Width );
        var orgSize = new Size( max, max );

        var squareImg = new Bitmap( orgSize.Width, orgSize.Height );

        // Insert Image
        using ( var g = Graphics.FromImage( squareImg ) )
        {
            g.FillRectangle( Brushes.Transparent, 0, 0, orgSize.Width, orgSize.Height );
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;
            // Integer division can shift the image by one pixel for odd differences, e.g. a 101x50
            // image is drawn at y = 50 - 25 = 25.
            g.DrawImage( img, orgSize.Width / 2 - img.Width / 2, orgSize.Height / 2 - img.Height / 2, img.Width, img.Height );
        }

        return squareImg.ChangeImageFormat( format );
    }

    /// <summary>
    /// 이미지를 투명 배경 이미지로 만드는 메소드
    /// </summary>
    /// <param name="img">이미지</param>
    /// <returns>투명 배경 이미지</returns>
    public static Bitmap ToTransparentImage( this Bitmap img )
    {
        var format = GetImageFormat( img );

        // Working on a copy leaves the caller's bitmap untouched.
        var png = new Bitmap( img );

        var xx = png.Width;
        var yy = png.Height;

        for ( var x = 0; x < xx; x++ )
        {
            for ( var y = 0; y < yy; y++ )
            {
                if ( png.GetPixel( x, y ) == Color.Transparent )
                    continue;

                var c = png.GetPixel( x, y );
                var alpha = Convert.ToInt32( c.A );
                var red = Convert.ToInt32( c.R );
                var green = Convert.ToInt32( c.G );
                var blue = Convert.ToInt32( c.B );

                // Near-white pixels (every channel at least 230, e.g. 240,235,250) and fully
                // transparent pixels become transparent; any other partly transparent pixel keeps
                // its colour at alpha 255.
                if ( ( red >= 230 && green >= 230 && blue >= 230 ) || alpha == 0 )
                    png.SetPixel( x, y, Color.Transparent );
                else if ( alpha < 255 )
                    png.SetPixel( x, y, Color.FromArgb( 255, red, green, blue ) );
            }
        }

        return png.ChangeImageFormat( format );
    }

    /// <summary>
    /// Re-encodes an image into a memory stream and decodes it again, so the returned Bitmap
    /// carries the requested RawFormat.
    /// </summary>
    public static Bitmap ChangeImageFormat( this Image image, ImageFormat format )
    {
        // The stream stays open for the lifetime of the returned Bitmap, as GDI+ requires.
        var tempStream = new MemoryStream();
        // Formats with no built-in GDI+ encoder, such as MemoryBmp, are written as PNG instead.
        var hasEncoder = Array.Exists( ImageCodecInfo.GetImageEncoders(), e => e.FormatID == format.Guid );
        image.Save( tempStream, hasEncoder ? format : ImageFormat.Png );
        // The stream is rewound so the new Bitmap decodes from its first byte.
        tempStream.Position = 0;

        return new Bitmap( tempStream );
    }
}
