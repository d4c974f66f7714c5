/*
 * Organisation entity exposed over OData, keyed by dbid; uidParent may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Организация (REF_company); набор OData «Company»</summary>
	public class Company
	{
		/// <summary>Ключ OData</summary>
		[Key]
		public Guid dbid { get; set; }

		public string name { get; set; }

		public string fullName { get; set; }

		public string abbrName { get; set; }

		public Guid? uidParent { get; set; }
	}
}
