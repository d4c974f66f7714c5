/*
 * Holds integer duration figures for one GtmId in a given Year and Month.
 */
using System;

namespace WSReport.Web.Model
{
    public class Duration
    {
        public Guid GtmId { get; set; }
        public int IncidentDuration { get; set; }

        public int Month { get; set; }

        public int NpvDuration { get; set; }
        public int Value { get; set; }
        public int Year { get; set; }

    }
}
