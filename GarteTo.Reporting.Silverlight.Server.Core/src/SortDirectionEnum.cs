/*
 * Sort and search options; SortDirectionEnum is the direction argument of the report service's
 * Sort operation.
 */
namespace GarteTo.Reporting.Silverlight.Server.Core {
	public enum SortDirectionEnum {
		Ascending,

		Descending,

		None
	}

	public enum SearchDirectionEnum {
		Forward,

		Backward,		
	}

	public enum SearchTypeEnum {
		Reporting,

		Shooter,

		Document
	}
}
