using System.IO;
using System.Threading.Tasks;

namespace TELSAZO.Palette.Extensions
{
    public static class DirectoryInfo_ExtensionMethods
	{
		/// <summary>
		/// Whether the directory exists, answered within timeout milliseconds; a folder on a network
		/// share that does not answer in time counts as missing.
		/// </summary>
		public static bool ExistsWithTimeout(this DirectoryInfo di,  int timeout) 
		{ 
			var exists = Task.Run(() => Directory.Exists(di.FullName));
			return exists.Wait(timeout) && exists.Result; 
		}
	}
}
