// Stand-in for NAppUpdate.Framework (which no registry serves): the update source that reads the
// feed and the update files from the URLs it is given (any scheme WebClient handles, file:// too).
using System.IO;
using System.Net;

namespace NAppUpdate.Framework.Sources
{
	public interface IUpdateSource
	{
		string GetUpdatesFeed();

		/// <summary>Downloads the file and sets tempFileLocation to where it was stored.</summary>
		bool GetData(string filePath, string basePath, ref string tempFileLocation);
	}

	public class SimpleWebSource : IUpdateSource
	{
		private readonly string feedUrl;

		public SimpleWebSource(string feedUrl)
		{
			this.feedUrl = feedUrl;
		}

		public string GetUpdatesFeed()
		{
			using (var client = new WebClient())
				return client.DownloadString(feedUrl);
		}

		public bool GetData(string filePath, string basePath, ref string tempFileLocation)
		{
			var location = Path.GetTempFileName();
			using (var client = new WebClient())
				client.DownloadFile(filePath, location);
			tempFileLocation = location;
			return true;
		}
	}
}
