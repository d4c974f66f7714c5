/*
 * Exposes dashboard mailing settings in three ways. A window query lists report mailings due
 * between two times of day. A profile query lists company profiles with their users. A settings
 * endpoint reads and writes the XML settings stored per user or per profile. Storage work and XML
 * conversion go through DashboardService, and each write runs in one transaction, so the insert,
 * update or delete of a setting row happens whole or not at all.
 */
using System;
using System.Linq;
using System.Web.Http;
using crs.model.Api;
using crs.model.Db;
using Crs.Db;
using LinqToDB;
using WSReport.Web.Services;
using ProfileDto = crs.model.Api.ProfileDto;

namespace WSReport.Web.Controllers
{
    public class DashboardMailingController : BaseApiController
    {
        [HttpGet]
        [Route("api/dashboard/mailing")]
        public IHttpActionResult Index(string startTime, string endTime)
        {
            var dashboardService = new DashboardService();
            // Both bounds must parse as TimeSpan, for example "08:00"; a malformed value throws
            // before any database work.
            var actualStartTime = TimeSpan.Parse(startTime);
            var actualEndTime = TimeSpan.Parse(endTime);
            var settings = dashboardService.GetMailingSettingDtos(actualStartTime, actualEndTime);
            return Ok(settings);
        }

        [HttpGet]
        [Route("api/dashboard/profiles")]
        public IHttpActionResult GetProfiles()
        {
            using (var udpCtx = DataContextFactory.CreateUdpsysContext())
            {
                // Profiles without a company are skipped. The list is materialized first, then one
                // users query per profile runs in the still-open context, so the result must be
                // turned into an array before the context is disposed.
                var profiles = udpCtx.udp_Profiles
                    .Where(t => t.uidCompany != null)
                    .ToList()
                    .Select(profile => new ProfileDto
                    {
                        Id = profile.id,
                        Name = string.IsNullOrEmpty(profile.annotation) ? profile.name : profile.annotation,
                        Users = udpCtx.udp_UserProfiles
                            .Where(up => up.idProfile == profile.id)
                            .Join(udpCtx.udp_Users,
                                up => (int?)up.idUser, u => (int?)u.id,
                                (up, u) => new UserDto { Id = u.id, Name = u.name })
                            .Distinct(t => t.Id)
                            .ToArray()
                    })
                    .ToArray();

                return Ok(profiles);
            }
        }

        [HttpGet]
        [Route("api/dashboard/settings/{source}/{id}")]
        public IHttpActionResult GetSettings(SettingsSource source, int id)
        {
            using (var udpCtx = DataContextFactory.CreateUdpsysContext())
            {
                var service = new DashboardService();
                var setting = service.GetSettingsFrom(udpCtx, source, id);
                if (setting == null)
                {
                    // When no row is stored, the response is 200 with an empty body rather than
                    // 404.
                    return Ok();
                }
                var deserializedData = DashboardService.DeserializeXml<DashboardMailingData[]>(setting.dataContent);
                return Ok(deserializedData);
            }
        }


        [HttpPost]
        [Route("api/dashboard/settings/{source}/{id}")]
        public IHttpActionResult CreateSettings(SettingsSource source, int id, [FromBody] DashboardMailingData[] data)
        {
            DashboardMailingData[] dataWithTime;

            using (var udpCtx = DataContextFactory.CreateUdpsysContext())
            {
                udpCtx.BeginTransaction();
                try
                {
                    var service = new DashboardService();
                    // Entries with empty Times are discarded: posting [{Times:""},{Times:"08:00"}]
                    // keeps only the second.
                    dataWithTime = data.Where(t => !string.IsNullOrEmpty(t.Times)).ToArray();
                    var setting = service.GetSettingsFrom(udpCtx, source, id);
                    // Insert when nothing is stored yet and entries remain; replace the content
                    // when a row exists and entries remain; delete the row when it exists but
                    // nothing is left. With no row and nothing left, nothing is written.
                    if (setting == null && dataWithTime.Any())
                    {
                        udpCtx.udp_DashboardMailingSettings.Insert(() => new udp_DashboardMailingSettings
                        {
                            idProfile = source == SettingsSource.Profile ? id : (int?)null,
                            idUser = source == SettingsSource.User ? id : (int?)null,
                            dataContent = DashboardService.SerializeXml(dataWithTime)
                        });
                    }
                    else if (setting != null && dataWithTime.Any())
                    {
                        setting.dataContent = DashboardService.SerializeXml(dataWithTime);
                        udpCtx.Update(setting);
                    }
                    else if (setting != null)
                    {
                        udpCtx.Delete(setting);
                    }
                    udpCtx.CommitTransaction();
                    return Ok();
                }
                catch (Exception)
                {
                    // Any failure undoes the partial write and is rethrown to the caller.
                    udpCtx.RollbackTransaction();
                    throw;
                }
            }
        }

    }
}
