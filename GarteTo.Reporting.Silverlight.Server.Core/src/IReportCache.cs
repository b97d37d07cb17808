/*
 * Storage contract for executions, documents and pages. Implementations may ignore the extra
 * parameters or store nothing, so a get can return null after an add.
 */
namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public interface IReportCache
    {
        void AddExecutionToCache(string executionId, object executionCacheObject);
        object GetExecutionFromCache(string executionId);
        void AddDocumentToCache(string key, object value, params object[] parameters);
        object GetDocumentFromCache(string key);
        void AddPageToCache(string key, PageInfo value, params object[] parameters);
        object GetPageFromCache(string key);
    }
}
