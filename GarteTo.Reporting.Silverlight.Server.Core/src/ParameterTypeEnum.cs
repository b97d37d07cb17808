/*
 * These are the value types and states of a report parameter; with no explicit numbers, each
 * member's integer follows declaration order from zero.
 */
using System;

namespace GarteTo.Reporting.Silverlight.Server.Core {
	public enum ParameterTypeEnum {
		Boolean,

		DateTime,

		Float,

		Integer,

		String
	}

	public enum ParameterStateEnum {
		DynamicValuesUnavailable,

		HasOutstandingDependencies,

		HasValidValue,

		MissingValidValue
	}
}
