using System;
using GarteTo.Framework.Localization;
using Microsoft.Reporting.WebForms;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
	/// <summary>
	/// Определяет класс для кэша локальных отчётов - одна сессия.
	/// </summary>
	[Serializable]
	public class ExecutionCacheObjectLocal : ExecutionCacheObject
	{
		/// <summary>
		/// Перегруженный конструктор.
		/// </summary>
		/// <param name="executionId">Id отчета.</param>
		/// <param name="documentName">Имя документа.</param>
		public ExecutionCacheObjectLocal(string executionId, string documentName) : base(executionId, documentName) { }

		public ExecutionCacheObjectLocal(string executionId, string documentName, ReportExecutionInfo executionInfo)
			: this(executionId, documentName)
		{
			ExecutionInfo = executionInfo;
		}

		public ReportExecutionInfo ExecutionInfo { get; set; }

		public LocalReport LocalReport { get; set; }
	}
}
