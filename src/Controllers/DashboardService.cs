/*
 * Stores dashboard mailing settings as an XML array of report entries, held in one column of a row
 * per user or per profile, and reads them back. GetMailingSettingDtos loads every row and expands
 * it into one item per report entry, each carrying the row's owner ids. It then keeps only items
 * with at least one send time inside a half-open window. GetSettingsFrom looks up the row for a
 * given owner, and the static XML helpers convert between the column text and the data arrays the
 * controller uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using crs.model.Api;
using crs.model.Db;
using Crs.Db;
using LinqToDB;

namespace WSReport.Web.Controllers
{
    public sealed class DashboardService
    {
        public void AddMailingSettings(DashboardMailingItemDto dashboardMailing)
        {
            var newData = new DashboardMailingData
            {
                Report = dashboardMailing.Report,
                Times = dashboardMailing.Times
            };
            // The new row holds a one-element array, so the column has the same shape as rows
            // written by the controller.
            var data = new List<DashboardMailingData>(new[] { newData });
            var serializedData = SerializeXml(data.ToArray());
            var entity = new udp_DashboardMailingSettings
            {
                dataContent = serializedData,
                idUser = dashboardMailing.UserId,
                idProfile = dashboardMailing.RoleId
            };
            using (var udpCtx = DataContextFactory.CreateUdpsysContext())
            {
                // A new row is inserted without checking for an existing row for the same owner.
                udpCtx.Insert(entity);
            }
        }

        public ActualDashboardMailingItem[] GetMailingSettingDtos(TimeSpan startTime, TimeSpan endTime)
        {
            using (var udpCtx = DataContextFactory.CreateUdpsysContext())
            {
                // AsParallel pulls all rows from the database and deserializes them on several
                // threads, so the result order is not fixed.
                var items = udpCtx.udp_DashboardMailingSettings
                    .AsParallel()
                    .SelectMany(CreateDeserialized);

                return items
                    .Where(x => Filter(x, startTime, endTime))
                    .Select(x => new ActualDashboardMailingItem
                    {
                        Report = x.Report,
                        RoleId = x.RoleId,
                        UserId = x.UserId,
                        Frequency = x.Frequency
                    })
                    .ToArray();

            }
        }

        public udp_DashboardMailingSettings GetSettingsFrom(UdpContext udpCtx, SettingsSource source, int id)
        {
            switch (source)
            {
                case SettingsSource.User:
                    // SingleOrDefault throws when more than one row matches, so at most one row
                    // per user or per profile is expected.
                    return udpCtx.udp_DashboardMailingSettings.SingleOrDefault(t => t.idUser == id);
                case SettingsSource.Profile:
                    return udpCtx.udp_DashboardMailingSettings.SingleOrDefault(t => t.idProfile == id);
                default: throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }
        }

        private bool Filter(DashboardMailingDeserializedItem item, TimeSpan startTime, TimeSpan endTime)
        {
            if (!item.Times.Any()) return false;

            // Each time is parsed with TimeSpan.Parse, so a single malformed entry throws for the
            // whole query.
            return item.Times
                .Select(TimeSpan.Parse)
                .Where(x => TimeInRange(x, startTime, endTime))
                .Any();
        }

        private bool TimeInRange(TimeSpan currentTime, TimeSpan startTime, TimeSpan endTime)
        {
            // The window includes its start and excludes its end. With 08:00 to 09:00, 08:00
            // matches and 09:00 does not, so adjacent windows never both match one time. A window
            // whose start is after its end, such as 23:00 to 01:00, matches nothing.
            return startTime <= currentTime && currentTime < endTime;
        }

        private static IEnumerable<DashboardMailingDeserializedItem> CreateDeserialized(udp_DashboardMailingSettings dbo)
        {
            var items = DeserializeXml<DashboardMailingData[]>(dbo.dataContent);
            foreach (var item in items)
            {
                // Times are split on ';' with empty parts dropped, so "08:00;;12:30;" gives two
                // entries; a null Times becomes an empty array.
                var times = item.Times?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                yield return new DashboardMailingDeserializedItem
                {
                    Report = item.Report,
                    RoleId = dbo.idProfile,
                    UserId = dbo.idUser,
                    Times = times ?? new string[0],
                    Frequency = item.Frequency
                };
            }
        }

        /// <summary>
        /// One report entry flattened together with the owner ids of the row it came from.
        /// </summary>
        private sealed class DashboardMailingDeserializedItem
        {
            public DashboardFrequencyType Frequency { get; set; }
            public DashboardReportType Report { get; set; }
            public string[] Times { get; set; }
            public int? UserId { get; set; }
            public int? RoleId { get; set; }
        }

        public static T DeserializeXml<T>(string xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException(nameof(xml));
            }

            using (var r = new StringReader(xml))
            using (var xr = XmlReader.Create(r, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(xr);
            }
        }

        public static string SerializeXml<TData>(TData data)
            where TData : class
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var sb = new StringBuilder();
            // The XML declaration names UTF-16, because StringWriter reports that encoding; the
            // text is stored as is.
            using (var sw = new StringWriter(sb))
            {
                var xmlSerializer = new XmlSerializer(typeof(TData));
                xmlSerializer.Serialize(sw, data);
                return sb.ToString();
            }
        }
    }
}
