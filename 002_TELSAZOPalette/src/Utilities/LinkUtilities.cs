/*
 * Hands a URL to Process.Start. Any exception is caught, and the URL and error message go to the
 * Rhino command line.
 */
using System.Diagnostics;
using Rhino;

namespace TELSAZO.Palette.Utilities;

public static class LinkUtilities
{
    public static void OpenUrl(string url)
    {
        try
        {
            Process.Start( url );
        }
        catch(System.Exception e)
        {
            RhinoApp.WriteLine( $"Could not open link: {url}" );
            RhinoApp.WriteLine( $"Error: {e.Message}" );
            
        }
    }
}
