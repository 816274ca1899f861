/*
 * Describes a document to open: its GUID, centre id, description, link, name and type, all as
 * strings.
 */
using System;
namespace Cydarex.Models.Parameters
{
	public class DocumentPageParam
	{
		public string GUID { get; set; }
		public string CentreID { get; set; }
		public string Description { get; set; }
		public string Link { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
