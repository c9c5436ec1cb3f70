using System;

/// <summary>
/// Global, as FilterPopup names it without using PelteRel.Rex.Web.
/// </summary>
[Flags]
public enum RexSearchFilter
{
	Owned = 1,
	ReadShared = 2,
	WriteShared = 4,
	All = Owned | ReadShared | WriteShared
}

namespace PelteRel.Rex.Web
{
	public enum RexSearchSortField { Name, LastUpdated, Created }

	public enum RexSearchSortMode { Ascending, Descending }

	/// <summary>
	/// The values the list searches put into their URL.
	/// </summary>
	public static class RexSearchExtensions
	{
		/// <summary>
		/// "true" when the filter contains the flag, else "false".
		/// </summary>
		public static string GetUrlValue(this RexSearchFilter filter, RexSearchFilter flag)
		{
			return (filter & flag) == flag ? "true" : "false";
		}

		public static string GetUrlValue(this RexSearchSortField field)
		{
			switch (field)
			{
				case RexSearchSortField.LastUpdated: return "lastUpdated";
				case RexSearchSortField.Created: return "dateCreated";
				default: return "name";
			}
		}

		public static string GetUrlValue(this RexSearchSortMode mode)
		{
			return mode == RexSearchSortMode.Descending ? "desc" : "asc";
		}
	}
}
