/*
 * Holds a float Value for one GtmId in a given Year and Month.
 */
using System;

namespace WSReport.Web.Model
{
    public class Penetration
    {
        public Guid GtmId { get; set; }

        public int Month { get; set; }

        public float Value { get; set; }

        public int Year { get; set; }
    }
}
