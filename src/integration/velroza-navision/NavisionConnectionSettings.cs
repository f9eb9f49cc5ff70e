/*
 * Holds the connection settings for a Navision database and keeps them in an XML file through
 * XmlSerializer, which writes and reads all ten public properties as elements named after them.
 * SaveToXml writes the current object, and the static LoadFromXml builds a new one from such a
 * file.
 */
using System.IO;
using System.Xml.Serialization;

namespace Selletec.ErpLink.Navision
{
	public class NavisionConnectionSettings
	{
		private string _driverType;
		private string _serverName;
		private string _netType;
		private string _databaseName;
		private int _cacheSize;
		private bool _useCommitCache;
		private bool _useWindowsAuthentication;
		private string _user;
		private string _password;
		private string _companyName;

		public string DriverType
		{
			get { return _driverType; }
			set { _driverType = value; }
		}

		public string ServerName
		{
			get { return _serverName; }
			set { _serverName = value; }
		}

		public string NetType
		{
			get { return _netType; }
			set { _netType = value; }
		}

		public string DatabaseName
		{
			get { return _databaseName; }
			set { _databaseName = value; }
		}

		public int CacheSize
		{
			get { return _cacheSize; }
			set { _cacheSize = value; }
		}

		public bool UseCommitCache
		{
			get { return _useCommitCache; }
			set { _useCommitCache = value; }
		}

		public bool UseWindowsAuthentication
		{
			get { return _useWindowsAuthentication; }
			set { _useWindowsAuthentication = value; }
		}

		public string User
		{
			get { return _user; }
			set { _user = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public string CompanyName
		{
			get { return _companyName; }
			set { _companyName = value; }
		}

		public static NavisionConnectionSettings LoadFromXml(string fileName)
		{
			// Only a missing file is caught, giving null; a missing directory, access errors or
			// XML the serializer cannot read still propagate to the caller.
			try
			{
				using( FileStream settingsReader = new FileStream(fileName, FileMode.Open) )
				{
					XmlSerializer xmlSerializer = new XmlSerializer(typeof (NavisionConnectionSettings));
					return (NavisionConnectionSettings) xmlSerializer.Deserialize(settingsReader);
				}
			}
			catch( FileNotFoundException )
			{
			}

			return null;
		}

		public void SaveToXml(string fileName)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof (NavisionConnectionSettings));
			// StreamWriter replaces any existing file at this path.
			using( TextWriter writer = new StreamWriter(fileName) )
			{
				xmlSerializer.Serialize(writer, this);
			}
		}
	}
}
