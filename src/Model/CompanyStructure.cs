/*
 * Describes one node of a company hierarchy by id, name, parent id and type Guid. It also exposes
 * shared read-only Guids named after hierarchy levels, which are of the same type as uidType.
 */
using System;
using System.Runtime.Serialization;

namespace WSReport.Web.Model
{
    public class CompanyStructure
    {
        [DataMember]
        public string dbid { get; set; }

        [DataMember]
        public string name { get; set; }

        [DataMember]
        public string uidParent { get; set; }

        /// <summary>
        /// uidType is a Guid, while dbid and uidParent are strings, so parent links are matched as
        /// text.
        /// </summary>
        [DataMember]
        public Guid uidType { get; set; }

        /// <summary>
        /// These static fields belong to the class rather than to instances, so they are not part
        /// of any serialized node.
        /// </summary>
        public static readonly Guid company = new Guid("10830B99-F298-4C99-AD7D-9D4EA6FE2D93");
        public static readonly Guid company_support = new Guid("286C29B4-8BDE-41A2-AB72-8B336F04360B");
        public static readonly Guid well_cluster = new Guid("563A4864-5EE3-4BAB-98BA-000667A90761");
        public static readonly Guid well = new Guid("FA3FED01-3CA5-417C-B7C3-8FBDE57B40B7");
        public static readonly Guid wellbore = new Guid("5FD2CF9F-AB73-42C8-A985-2E1F537709BF");
        public static readonly Guid Field = new Guid("8b220287-2a60-461e-834c-6a09052514b0");
        public static readonly Guid OilField = new Guid("50b277dd-d2f8-45a9-8165-7b19e3016731");
        public static readonly Guid Division = new Guid("5c989b26-0e03-4b7e-a6e5-1109bebe3f52");
        public static readonly Guid Sector = new Guid("27bdbf77-fa17-4944-99ff-209f78298a3a");
    }
}
