using System.IO;

namespace TELSAZO.Palette.Extensions
{
    public static class DirectoryInfo_ExtensionMethods
	{
		/// <summary>
		/// Always returns false, whatever the directory or timeout.
		/// </summary>
		public static bool ExistsWithTimeout(this DirectoryInfo di,  int timeout) 
		{ 
			return false; 
		}
	}
}
