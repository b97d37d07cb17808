/*
 * Stores documents and pages as files in a folder, by default the system temp path, writing each
 * value with XSerializationManager to a file named after its key. Adding and reading go through
 * the private AddToCache and GetFromCache helpers, and TryEraseCache trims old files. Executions
 * are not stored at all.
 */
using System;
using System.IO;
using GarteTo.Framework.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    class FileSystemCache : IReportCache
    {
        public FileSystemCache(string path)
        {
            RepositoryPath = path;
        }

        public FileSystemCache()
            : this(Path.GetTempPath())
        { }

        public string RepositoryPath { get; private set; }

        /// <summary>
        /// Example: with RepositoryPath C:\Temp and key abc the file is C:\Temp\abc.rstmp, so keys
        /// must be valid file names.
        /// </summary>
        private string MakePath(string fileName)
        {
            return Path.Combine(RepositoryPath, fileName + '.' + extension);
        }

        private const string extension = "rstmp";

        /// <summary>
        /// FileMode.Create overwrites an existing file for the same key; the extra parameters are
        /// unused.
        /// </summary>
        private void AddToCache(string key, object value, params object[] parameters)
        {
            using (FileStream fileStream = new FileStream(MakePath(key), FileMode.Create))
            {
                XSerializationManager.Write(value, fileStream);
            }
        }

        /// <summary>
        /// Returns null when no file exists for the key.
        /// </summary>
        private object GetFromCache(string key)
        {
            object result = null;
            string filePath = MakePath(key);

            if (File.Exists(filePath))
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    result = XSerializationManager.Read(fileStream);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes files created before toDate and stops once the deleted bytes reach maxMbSize
        /// megabytes; newer files are never touched. The size test truncates, so 10.9 MB counts as
        /// 10, and a maxMbSize of 0 stops after the first deletion. An error on a single file is
        /// swallowed and that file is skipped.
        /// </summary>
        public void TryEraseCache(DateTime toDate, int maxMbSize)
        {
            string[] files = Directory.GetFiles(RepositoryPath, "*." + extension, SearchOption.TopDirectoryOnly);
            long totalSize = 0;
            foreach (var item in files)
            {
                // A listed file may already be gone by the time the loop reaches it.
                if (File.Exists(item))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(item);
                        if (fi.CreationTime < toDate)
                        {
                            long size = fi.Length;
                            File.Delete(item);
                            totalSize += size;
                            if ((int)(totalSize / (1024 * 1024L)) >= maxMbSize)
                                break;
                        }
                    }
                    catch { }
                }
            }
        }

        #region IReportCache Members

        public void AddExecutionToCache(string executionId, object executionCacheObject)
        {
            // not implemented
        }

        /// <summary>
        /// Always returns null, so AbstractReportService.GetExecutionCacheObject reports every
        /// execution as out of cache with this store.
        /// </summary>
        public object GetExecutionFromCache(string executionId)
        {
            // not implemented
            return null;
        }

        public void AddDocumentToCache(string key, object value, params object[] parameters)
        {
            AddToCache(key, value, parameters);
        }

        public object GetDocumentFromCache(string key)
        {
            return GetFromCache(key);
        }

        public void AddPageToCache(string key, PageInfo value, params object[] parameters)
        {
            AddToCache(key, value, parameters);
        }

        public object GetPageFromCache(string key)
        {
            return GetFromCache(key);
        }

        #endregion
    }
}
