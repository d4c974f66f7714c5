/*
 * Builds a lookup of subtype display names from two enums and offers lookups by type and number or
 * by name, plus well and locality name strings. The constructor fills the lookup once; the lookups
 * are linear scans over that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using crs.Api;
using crs.Helpers;
using WSReport.Web.Model;
using Crs.Db;

namespace WSReport.Web.Services
{
    public class SppService
    {
        /// <summary>
        /// Each entry holds the owning well type, the enum value as an int, and its display name.
        /// </summary>
        readonly List<Tuple<Dn7WellTypeEnum, int, string>> _tuples = new List<Tuple<Dn7WellTypeEnum, int, string>>();

        public SppService()
        {
            // Dn7NnsEnum values are added under Manager first, and Dn7GsEnum values under
            // Wellsight second. If a display name appears in both, name lookups therefore return
            // the Manager entry.
            var items = Enum.GetValues(typeof(Dn7NnsEnum)).Cast<Dn7NnsEnum>().Select(f => Tuple.Create(Dn7WellTypeEnum.Manager, (int)f, f.GetEnumDisplayName<Dn7NnsEnum>(true))).ToArray();
            _tuples.AddRange(items);
            items = Enum.GetValues(typeof(Dn7GsEnum)).Cast<Dn7GsEnum>().Select(f => Tuple.Create(Dn7WellTypeEnum.Wellsight, (int)f, f.GetEnumDisplayName<Dn7GsEnum>(true))).ToArray();
            _tuples.AddRange(items);
        }

        public string GetSubTypeName(Dn7WellTypeEnum type, int subType)
        {
            // Returns null when no entry has that type and number.
            return _tuples.Where(f => f.Item1 == type && f.Item2 == subType).Select(f => f.Item3).FirstOrDefault();
        }

        public string[] GetEntities()
        {
            return _tuples.Select(f => f.Item3).ToArray();
        }

        public NameIdEntity<Dn7WellTypeEnum> GetEntityByName(string name)
        {
            // An unknown name throws ArgumentException rather than returning null.
            var tuple = _tuples.FirstOrDefault(t => t.Item3 == name);
            if (tuple == null)
            {
                throw new ArgumentException("name");
            }

            return new NameIdEntity<Dn7WellTypeEnum>
            {
                Id = tuple.Item2,
                Name = tuple.Item3,
                EnumValue = tuple.Item1
            };
        }

        /// <summary>
        /// Clusterprefixwellname
        /// Полное название скважины. СМБ организация 
        /// </summary>
        public string GetWellPathName(WellInfo well)
        {
            if (well == null)
            {
                return string.Empty;
            }

            // With locality "A", cluster "12" and well "7", the result is "A куст 12 Скважина 7".
            // A blank cluster leaves out the куст part, giving "A Скважина 7".
            var result = new StringBuilder();
            result.Append(well.LocalityName);
            if (!string.IsNullOrWhiteSpace(well.ClusterName))
            {
                result.Append($" куст {well.ClusterName}");
            }
            result.Append($" Скважина {well.WellName}");

            return result.ToString();
        }

        /// <summary>
        /// СМБ организация
        /// </summary>
        public string GetLocalityName(SppInfo sppInfo, WellInfo[] wellInfos)
        {
            // Without SmbLocalityId the well is matched by SmbWellId; otherwise by locality id. No
            // match gives an empty string.
            var result = (!sppInfo.SmbLocalityId.HasValue
                ? wellInfos.FirstOrDefault(t => t.SmbWellId == sppInfo.SmbWellId)?.LocalityName
                : wellInfos.FirstOrDefault(t => t.SmbLocalityId == sppInfo.SmbLocalityId)?.LocalityName) ??
                         string.Empty;

            return result;
        }
    }
}
