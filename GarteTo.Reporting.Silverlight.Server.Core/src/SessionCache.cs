/*
 * Keeps executions and documents in the current user's ASP.NET session under their keys, so they
 * share one key space and need HttpContext.Current with session state enabled;
 * AbstractReportService uses it by default.
 */
using System.Web;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    internal class SessionCache : IReportCache
    {
        #region IReportCache Members

        public void AddExecutionToCache(string executionId, object executionCacheObject)
        {
            HttpContext.Current.Session[executionId] = executionCacheObject;
        }

        public object GetExecutionFromCache(string executionId)
        {
            return HttpContext.Current.Session[executionId];
        }

        public void AddDocumentToCache(string key, object value, params object[] parameters)
        {
            HttpContext.Current.Session[key] = value;
        }

        public object GetDocumentFromCache(string key)
        {
            return HttpContext.Current.Session[key];
        }

        /// <summary>
        /// Pages are not kept here, and GetPageFromCache always returns null, so each page lookup
        /// misses this cache.
        /// </summary>
        public void AddPageToCache(string key, PageInfo value, params object[] parameters)
        {
            // Not implemented
        }

        public object GetPageFromCache(string key)
        {
            return null;
        }
        #endregion
    }
}
