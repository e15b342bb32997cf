using System;

namespace IBM.Data.Tools.IBMObjects
{
	/// <summary>
	/// The designer model's view of a connection.
	/// </summary>
	public class ModelConnection
	{
		public string ConnectionString { get; set; }
		public string DbPlatformName { get; set; }
		public string DbPlatformVersion { get; set; }
		public string CurrentSchema { get; set; }
		public int Timeout { get; private set; }

		public void SetTimeout(int timeout)
		{
			Timeout = timeout;
		}
	}
}
