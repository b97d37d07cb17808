/*
 * Holds the idle execution service clients for one service URL in first-in, first-out order. Pop
 * hands out the oldest idle client with the given credentials set, or builds a new client for the
 * URL when none is idle.
 */
using System.Collections.Generic;
using System.Net;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	internal class ServiceConnectionPoolGroup
	{
		/// <summary>
		/// This lock is static, so every group shares one lock rather than each URL having its own.
		/// </summary>
		private static readonly object _syncObject = new object();
		private readonly string _serviceUrl;
		private readonly List<ReportExecutionService> _connections = new List<ReportExecutionService>();

		public ServiceConnectionPoolGroup(string serviceUrl)
		{
			_serviceUrl = serviceUrl;
		}

		public void Push(ReportExecutionService connection)
		{
			lock (_syncObject)
			{
				_connections.Add(connection);
			}
		}

		public ReportExecutionService Pop(ICredentials credentials)
		{
			ReportExecutionService result;
			lock (_syncObject)
			{
				if (_connections.Count > 0)
				{
					result = _connections[0];
					_connections.RemoveAt(0);
					// A reused client gets the new caller's credentials, replacing those of its
					// previous user.
					result.Credentials = credentials;
				}
				else
				{
					result = new ReportExecutionService(_serviceUrl) {Credentials = credentials};
				}
			}
			return result;
		}
	}
}
