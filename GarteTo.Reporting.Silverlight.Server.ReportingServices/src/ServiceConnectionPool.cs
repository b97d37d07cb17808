/*
 * Hands out report execution service clients grouped by service URL, creating the group for a URL
 * the first time that URL is used. Pop takes a client from the URL's group with the caller's
 * credentials set. Push returns a client to the group named by the client's own Url, so a client
 * lands back in its group only while its Url is unchanged.
 */
using GarteTo.Reporting.Silverlight.Server.Core;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	using System.Collections.Generic;
	using System.Web;
	using System.Net;

	/// <summary>
	/// A simple pool of report execution service connections, grouped by service URL,
	/// that lets connections be reused between requests.
	/// </summary>
	internal class ServiceConnectionPool
	{
		private static ServiceConnectionPool _instance = null;

		private ServiceConnectionPool()
		{
		}

		public static ServiceConnectionPool Instance
		{
			get
			{
				// The lock makes sure only one instance is created even when several threads ask
				// at once.
				lock (_syncObject)
				{
					if (_instance == null)
					{
						_instance = new ServiceConnectionPool();
					}
				}
				return _instance;
			}
		}
		private static readonly object _syncObject = new object();

		#region Pool Methods

        public void Push(ReportExecutionService connection)
        {
            var group = GetGroup(connection.Url);
            group.Push(connection);
        }

        public ReportExecutionService Pop(string serviceUrl, ICredentials credentials)
		{
			return GetGroup(serviceUrl).Pop(credentials);
		}

		private ServiceConnectionPoolGroup GetGroup(string serviceUrl)
		{
			// The check and the insert run under the same lock, so two threads cannot create two
			// groups for one URL.
			lock (_syncObject)
			{
				if (!_groups.ContainsKey(serviceUrl))
					_groups[serviceUrl] = new ServiceConnectionPoolGroup(serviceUrl);
				return _groups[serviceUrl];
			}
		}

		private readonly Dictionary<string, ServiceConnectionPoolGroup> _groups = new Dictionary<string, ServiceConnectionPoolGroup>();

		#endregion

	}
}
