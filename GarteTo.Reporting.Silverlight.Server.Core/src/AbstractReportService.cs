/*
 * Base for report services. Subclasses implement the loading, parameter, rendering, search, export
 * and resource members declared abstract here. This class supplies the shared cache and turns
 * exceptions into serializable detail objects. The cache is chosen once in the constructor through
 * CreateCache, and GetExecutionCacheObject reads execution entries from it, turning a miss into an
 * error detail. HandleError first maps an exception through ExceptionBuilder.GetConcreteException
 * and then wraps it, with its inner chain, into ExceptionDetailBase subclasses that the abstract
 * methods can hand back through their out parameters.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public abstract class AbstractReportService : Component, IReportService, IReportServiceResources
    {
        #region Fields
        /// <summary>
        /// Each service instance builds its own provider, and the provider's constructor scans the
        /// system font folder, so creating a service costs a directory scan.
        /// </summary>
        protected readonly FontsProvider _fontsProvider = new FontsProvider();
        #endregion

        #region Constructors
        /// <summary>
        /// CreateCache is virtual and called here, so an override runs before the deriving class's
        /// constructor body and must not depend on fields that body sets.
        /// </summary>
        protected AbstractReportService()
        {
            ReportCache = CreateCache();
        }
        #endregion

        #region IReportService
        public abstract ReportExecutionInfo LoadReport(string report, out ExceptionDetailBase ReportError);
        public abstract ReportExecutionInfo LoadDrillthroughTarget(string id, string DrillthroughID, out ExceptionDetailBase ReportError);
        public abstract ReportExecutionInfo SetDataSourcesCredentials(string id, ReportDataSourceCredential[] credentials, out ExceptionDetailBase ReportError);
        public abstract ReportExecutionInfo SetParameters(string id, ReportParameterValue[] paramatersValues, string parametersLanguage, out ExceptionDetailBase ReportError);
        public abstract ExportsEnum[] ListExportsFormats(out ExceptionDetailBase ReportError);
        public abstract DocumentInfo GetDocumentInfo(string id, out ExceptionDetailBase ReportError);
        public abstract string Render(string id, out ExceptionDetailBase ReportError);
        public abstract PageInfo GetPageInfo(string id, int pageNumber, out ExceptionDetailBase ReportError);
        #endregion

        #region IReportServiceResources

        public abstract void Init();
        public abstract SearchResult Find(string id, FindOptions findOptions, out ExceptionDetailBase ReportError);
        public abstract int Sort(string id, string elementId, SortDirectionEnum sortDirection, out ExceptionDetailBase reportError);

        public abstract Stream Export(string id, string documentName, string format);
        public abstract Stream Print(string id, string documentName);
        public abstract Stream GetHtmlImage(string executionId, string imageId);

        public abstract Stream GetImage(string id, int pageIndex, int controlIndex);
        public abstract Stream GetImageStream(string id, string resourceId);
        public abstract Stream GetFont(string resourceKey);
        public abstract Stream GetResource(string culture);
        #endregion

        #region Properties and methods
        protected IReportCache ReportCache { get; private set; }

        /// <summary>
        /// The default store is the per-user ASP.NET session; override this to return another
        /// IReportCache.
        /// </summary>
        protected virtual IReportCache CreateCache()
        {
            return new SessionCache();
        }

        /// <summary>
        /// Returns null and sets reportError to a NoCachedDocumentExceptionDetail when the id is
        /// missing or the stored entry is not an ExecutionCacheObject, because the as cast yields
        /// null in both cases; callers must check the result.
        /// </summary>
        protected ExecutionCacheObject GetExecutionCacheObject(string executionId, out ExceptionDetailBase reportError)
        {
            reportError = null;
            ExecutionCacheObject executionInfo = ReportCache.GetExecutionFromCache(executionId) as ExecutionCacheObject;
            if (executionInfo == null)
            {
                reportError = HandleError(new NoCachedDocumentException("Document is out of cache"));
            }
            return executionInfo;
        }

        protected virtual ExceptionDetailBase HandleError(Exception e)
        {
            return CreateExceptionRecursive(ExceptionBuilder.GetConcreteException(e));
        }

        /// <summary>
        /// Builds the detail chain from the innermost exception outward, so each detail's
        /// InnerException mirrors the exception's own chain. Types are compared exactly, so
        /// subclasses of the listed exceptions get a plain ExceptionDetailBase. Only the outermost
        /// exception passes through GetConcreteException in HandleError; inner ones are wrapped as
        /// they are.
        /// </summary>
        private ExceptionDetailBase CreateExceptionRecursive(Exception e)
        {
            ExceptionDetailBase detail = null;
            if (e.InnerException != null)
                detail = CreateExceptionRecursive(e.InnerException);

            Type eType = e.GetType();

            if (eType == typeof(NoCachedDocumentException))
                return new NoCachedDocumentExceptionDetail(e, detail);

            if (eType == typeof(ExecutionNotFoundException))
                return new ExecutionNotFoundExceptionDetail(e, detail);

            else
                if (eType == typeof(ReportProcessingException))
                    return new ProcessingExceptionDetail(e, detail);

                else
                    return new ExceptionDetailBase(e, detail);
        }
        #endregion
    }
}
