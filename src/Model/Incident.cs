/*
 * Plain record giving the incident Count for one GtmId in a given Year and Month.
 */
using crs.model.Api;
using Crs.Db;
using System;
using System.ServiceModel.DomainServices.Server.ApplicationServices;

namespace WSReport.Web.Model {
    public class Incident {
        public Guid GtmId { get; set; }

        public int Year { get; set; }

        public int Month { get; set; }

        public int Count { get; set; }
    }
}
