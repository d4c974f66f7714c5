/*
 * Carries one integration-log entry, with service, start time, status, message and error flag.
 * Duration and UpdatedRows are nullable so an entry can lack them.
 */
using System;

namespace WSReport.Web.Model
{
    public class IntegrationLogDto
    {
        public double? Duration { get; set; }

        public bool HasError { get; set; }

        public Guid Id { get; set; }

        public string Message { get; set; }

        public string ServiceName { get; set; }

        public DateTime StartDate { get; set; }

        public string Status { get; set; }

        public int? UpdatedRows { get; set; }

    }
}
