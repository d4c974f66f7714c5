/*
 * Data contracts that bundle one well's NzWell record with its Nz stages, positions,
 * position-to-stage links and daily items, plus StageDay date spans, the well's Guid and its name,
 * so they can be serialized and sent as a single object.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.DomainServices.Server;
using Crs.Db;
using crs.Helpers;
using crs.model;

namespace Draledex.ServiceModel.DomainServices.Server
{
	[DataContract]
    public class DailyCostWellInfo
    {
        [DataMember]
        public TblNarZakazWell NzWell { get; set; }

        [DataMember]
        public TblNarZakazStage[] NzStages { get; set; }

        [DataMember]
        public TblNarZakazPosition[] NzPositions { get; set; }

        [DataMember]
        public TblNarZakazPosition2Stage[] NzPositionsStages { get; set; }

        [DataMember]
        public TblNarZakazPositionDay[] NzDailyItems { get; set; }

        [DataMember]
        public StageDay[] StageDay { get; set; }

        [DataMember]
        public Guid UidWell { get; set; }

        [DataMember]
        public string WellName { get; set; }

    }

    /// <summary>
    /// Holds one stage's start and finish dates, stage-kind Guid and name; only the members marked
    /// DataMember are serialized.
    /// </summary>
    [DataContract]
    public class StageDay
    {
        [DataMember]
        public DateTime DateBegin { get; set; }

        [DataMember]
        public DateTime DateFinish { get; set; }

        [DataMember]
        public Guid uidStageKind { get; set; }

        [DataMember]
        public string StageName { get; set; }
        
    }
}
