-- Схема базы wellsite (CrsContext): таблицы и столбцы с именами, как их отображают классы Crs.Db.

CREATE TABLE "APP_settings" (
	"dbid" uuid NOT NULL,
	"uidApp" uuid NOT NULL,
	"userName" text,
	"key" text NOT NULL,
	"contents" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_SapVendor" (
	"code" text NOT NULL,
	"VendorName" text,
	"uidSmbCompany" uuid,
	PRIMARY KEY ("code")
);

CREATE TABLE "CRS_agreement" (
	"DocumentId" text NOT NULL,
	"BaseDocumentId" text,
	"DocumentTypeName" text,
	"ExternalID" text,
	"BranchName" text,
	"uidBranch" uuid,
	"Contragent" text,
	"Code_KT020" text,
	"ServiceName" text,
	"SignDate" timestamp,
	"BeginDate" timestamp NOT NULL,
	"EndDate" timestamp NOT NULL,
	PRIMARY KEY ("DocumentId")
);

CREATE TABLE "CRS_doc_object" (
	"dbid" uuid NOT NULL,
	"name" text,
	"title" text,
	"fileType" text,
	"frontPage" bytea,
	"docDate" timestamp,
	"uidDocType" uuid,
	"projectNumber" text,
	"uploaderName" text,
	"timeUpload" timestamp,
	"editorName" text,
	"timeEditing" timestamp,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_doc_project" (
	"dbid" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_doc_sanction" (
	"dbid" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_document2object" (
	"dbid" uuid NOT NULL,
	"uidDocument" uuid NOT NULL,
	"uidObject" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_dzo_rating" (
	"uidDzo" uuid NOT NULL,
	"uidParam" uuid NOT NULL,
	"period" timestamp NOT NULL,
	"value" double precision,
	PRIMARY KEY ("uidDzo", "uidParam", "period")
);

CREATE TABLE "CRS_dzo_rating_param" (
	"dbid" uuid NOT NULL,
	"name" text NOT NULL,
	"measure" text NOT NULL,
	"uidDrillType" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_nsi_field" (
	"Code" text NOT NULL,
	"Name" text,
	"uidUsoi" text,
	PRIMARY KEY ("Code")
);

CREATE TABLE "CRS_nsi_well" (
	"Code" text NOT NULL,
	"Name" text,
	"FieldCode" text,
	"ClusterCode" text,
	"uidSmbObject" uuid,
	"editorName" text,
	"timeEditing" timestamp,
	PRIMARY KEY ("Code")
);

CREATE TABLE "CRS_ois_well" (
	"wellId" text NOT NULL,
	"localityName" text,
	"clusterName" text,
	"wellName" text,
	"explorationTimeBegin" timestamp,
	"explorationTimeEnd" timestamp,
	"vnrTimeBegin" timestamp,
	"vnrTimeEnd" timestamp,
	"enterDate" timestamp,
	PRIMARY KEY ("wellId")
);

CREATE TABLE "CRS_ref_doc_type" (
	"dbid" uuid NOT NULL,
	"value" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_ref_field" (
	"dbid" uuid NOT NULL,
	"name" text,
	"uidWSLocality" uuid,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_ref_geological_horizon" (
	"dbid" uuid NOT NULL,
	"uidField" uuid NOT NULL,
	"value" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_report" (
	"dbid" uuid NOT NULL,
	"name" text,
	"requestData" text,
	"reportExtension" text,
	"reportBytes" bytea,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"lastAccessName" text,
	"timeLastAccess" timestamp,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_sap_spp" (
	"uidSpp" text NOT NULL,
	"SppName" text,
	"DzoCode" text,
	"DepositName" text,
	"ParsedDepositName" text,
	"ManualDepositName" text,
	"ClusterName" text,
	"ParsedClusterName" text,
	"ManualClusterName" text,
	"WellName" text,
	"ParsedWellName" text,
	"ManualWellName" text,
	"notCostSpp" boolean NOT NULL DEFAULT false,
	"uidSmbGtm" uuid,
	"manualSmbWell" boolean NOT NULL DEFAULT false,
	"dn7Type" smallint NOT NULL DEFAULT 0,
	"dn7SubType" smallint NOT NULL DEFAULT 0,
	"minTransactionDate" timestamp,
	"maxTransactionDate" timestamp,
	"uidSmbLocality" uuid,
	"dateExcludeFromNzs" timestamp,
	"designSolution" text,
	"editorName" text,
	"timeEditing" timestamp,
	PRIMARY KEY ("uidSpp")
);

CREATE TABLE "CRS_sap_transaction" (
	"dbid" uuid NOT NULL,
	"WorkBreakdownStructure" text NOT NULL,
	"PostingDate" timestamp NOT NULL,
	"Ammount" numeric NOT NULL DEFAULT 0,
	"DzoCode" text,
	"VendorCode" text,
	"CostItem" text,
	"EkubrdService" text,
	"CostCategoryItem" text,
	"uidCalculationSet" uuid,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_smb_well" (
	"dbid" uuid NOT NULL,
	"uidSmbGtm" uuid NOT NULL,
	"uidSmbWell" uuid NOT NULL,
	"uidSmbCompany" uuid NOT NULL,
	"uidSmbLocality" uuid NOT NULL,
	"uidSmbCluster" uuid NOT NULL,
	"dzoName" text,
	"dzoShortName" text,
	"localityName" text,
	"clusterName" text,
	"wellName" text,
	"isDeleted" boolean NOT NULL DEFAULT false,
	"drillType" integer NOT NULL DEFAULT 0,
	"profileType" integer NOT NULL DEFAULT 0,
	"uidGeoTarget" integer NOT NULL DEFAULT 0,
	"activeComplex" text,
	"projectNumber" text,
	"uidNsi" text,
	"uidProduction" text,
	"isOisCodeManualSet" boolean NOT NULL DEFAULT false,
	"isSapCodeManualSet" boolean NOT NULL DEFAULT false,
	"uidNarZakazWell" uuid,
	"drillBeginActual" timestamp,
	"drillEndActual" timestamp,
	"explorationBeginActual" timestamp,
	"explorationEndActual" timestamp,
	"vnrBeginActual" timestamp,
	"vnrEndActual" timestamp,
	"exploitationBeginActual" timestamp,
	"dataVvodaVOsnovnyeFondy" timestamp,
	"dataSdachiActual" timestamp,
	"underDrillRig" timestamp,
	"isEnergyStandalone" boolean NOT NULL DEFAULT false,
	"isRoadStandalone" boolean NOT NULL DEFAULT false,
	"isAmbarDrilling" boolean,
	"pressureByPlastSpravke" double precision,
	"pressureActual" double precision,
	"dn7CodeActual" integer,
	"grpCount" integer NOT NULL DEFAULT 0,
	"vmrOpsCount" integer NOT NULL DEFAULT 0,
	"vmrMobilizationCountActual" integer NOT NULL DEFAULT 0,
	"vmrPereezdCountActual" integer NOT NULL DEFAULT 0,
	"vmrPrimaryMontageCountActual" integer NOT NULL DEFAULT 0,
	"vmrMontageCountActual" integer NOT NULL DEFAULT 0,
	"vmrDemontageCountActual" integer NOT NULL DEFAULT 0,
	"vmrPeredvizkiCountActual" integer NOT NULL DEFAULT 0,
	"drillingContractor" text,
	"useTopDrive" boolean,
	"techSpecific" text,
	"geoSpecific" text,
	"editorName" text,
	"timeEditing" timestamp,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_v_drill_plan" (
	"dbid" uuid NOT NULL,
	"uidCompany" uuid NOT NULL,
	"companyName" text,
	"name" text,
	"date1" timestamp,
	"user1" text,
	"reviewStatus" integer,
	"reviewDate" timestamp,
	"reviewUser" text,
	"date2" timestamp,
	"user2" text,
	"date3" timestamp,
	"user3" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_v_drill_plan_well" (
	"dbid" uuid NOT NULL,
	"uidPlan" uuid NOT NULL,
	"uidLocality" uuid,
	"localityName" text,
	"uidCluster" uuid,
	"clusterName" text,
	"uidWell" uuid NOT NULL,
	"wellName" text,
	"dn7Type" integer NOT NULL DEFAULT 0,
	"depthPlan" double precision,
	"durationPlan" double precision,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "CRS_well_contractor" (
	"dbid" uuid NOT NULL,
	"uidWellWork" uuid NOT NULL,
	"uidCompany" uuid NOT NULL,
	"uidCompanyLine" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_company" (
	"dbid" uuid NOT NULL,
	"uidParent" uuid,
	"name" text NOT NULL,
	"fullName" text,
	"abbrName" text,
	"sapBeCode" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_drill_schema" (
	"dbid" uuid NOT NULL,
	"name" text,
	"pilotCount" integer NOT NULL DEFAULT 0,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_geo_horizon" (
	"dbid" uuid NOT NULL,
	"name" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_liquidation_reason" (
	"dbid" uuid NOT NULL,
	"name" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_locality" (
	"dbid" uuid NOT NULL,
	"name" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_losttime_reason" (
	"dbid" uuid NOT NULL,
	"parentDBID" uuid,
	"name" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_operator" (
	"dbid" uuid NOT NULL,
	"uidCompany" uuid NOT NULL,
	"num" integer NOT NULL DEFAULT 0,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_well" (
	"dbid" uuid NOT NULL,
	"uidCluster" uuid NOT NULL,
	"name" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_well_category" (
	"dbid" uuid NOT NULL,
	"value" text NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "REF_well_cluster" (
	"dbid" uuid NOT NULL,
	"uidLocality" uuid NOT NULL,
	"name" text NOT NULL,
	"isCluster" boolean NOT NULL DEFAULT false,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakaz" (
	"dbid" uuid NOT NULL,
	"name" text,
	"fileBytes" bytea,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakaz2Object" (
	"dbid" uuid NOT NULL,
	"uidNarZakaz" uuid NOT NULL,
	"uidObject" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakazPosition" (
	"dbid" uuid NOT NULL,
	"uidNarZakaz" uuid NOT NULL,
	"num" integer NOT NULL DEFAULT 0,
	"name" text,
	"unitName" text,
	"price" double precision,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakazPosition2Stage" (
	"dbid" uuid NOT NULL,
	"uidNarZakazPosition" uuid NOT NULL,
	"uidNarZakazWell" uuid NOT NULL,
	"uidNarZakazStage" uuid NOT NULL,
	"positionValue" double precision NOT NULL DEFAULT 0,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakazPositionDay" (
	"dbid" uuid NOT NULL,
	"uidNarZakazPosition2Stage" uuid NOT NULL,
	"uidSmbWell" uuid NOT NULL,
	"year" integer NOT NULL DEFAULT 0,
	"month" integer NOT NULL DEFAULT 0,
	"day" integer NOT NULL DEFAULT 0,
	"amount" double precision NOT NULL DEFAULT 0,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakazStage" (
	"dbid" uuid NOT NULL,
	"uidNarZakazWell" uuid NOT NULL,
	"stageName" text,
	"uidStageKind" uuid,
	"stageCost" double precision NOT NULL DEFAULT 0,
	"sheetStageCost" double precision,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblNarZakazWell" (
	"dbid" uuid NOT NULL,
	"uidNarZakaz" uuid NOT NULL,
	"name" text,
	"sheetTotalCost" double precision,
	"sheetDrillingCost" double precision,
	"sheetVmrCost" double precision,
	"sheetExplorationCost" double precision,
	"sheetMaterialCost" double precision,
	"warnWhileParse" text,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblSapCalculationSet" (
	"dbid" uuid NOT NULL,
	"uidParent" uuid,
	"name" text NOT NULL,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "TblSapCalculationSetItems" (
	"dbid" uuid NOT NULL,
	"uidSet" uuid NOT NULL,
	"CostItem" text,
	"EkubrdService" text,
	"CostCategoryItem" text,
	"creatorName" text,
	"timeCreation" timestamp NOT NULL,
	"editorName" text,
	"timeEditing" timestamp NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_activity" (
	"dbid" uuid NOT NULL,
	"timeBegin" timestamp NOT NULL,
	"timeEnd" timestamp,
	"description" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_complex" (
	"dbid" uuid NOT NULL,
	"uidWellPhase" uuid NOT NULL,
	"uidType" uuid NOT NULL,
	"timeBegin" timestamp,
	"timeEnd" timestamp,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_drill_activity" (
	"dbid" uuid NOT NULL,
	"uidDrillStageFact" uuid NOT NULL,
	"uidActivity" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_drill_base_work" (
	"dbid" uuid NOT NULL,
	"uidDrillActivity" uuid NOT NULL,
	"uidWellbore" uuid NOT NULL,
	"uidIncident" uuid,
	"penetration" real,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_drill_stage" (
	"dbid" uuid NOT NULL,
	"uidStage" uuid NOT NULL,
	"name" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_drill_stage_fact" (
	"dbid" uuid NOT NULL,
	"uidDrillStage" uuid NOT NULL,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_drill_time_balance" (
	"dbid" uuid NOT NULL,
	"uidDrillBaseWork" uuid NOT NULL,
	"duration" double precision NOT NULL DEFAULT 0,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_losttime_incident" (
	"dbid" uuid NOT NULL,
	"uidReason" uuid NOT NULL,
	"description" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_stage" (
	"dbid" uuid NOT NULL,
	"uidComplex" uuid NOT NULL,
	"name" text,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_well_work" (
	"dbid" uuid NOT NULL,
	"uidWell" uuid NOT NULL,
	"uidOperator" uuid NOT NULL,
	"name" text,
	"uidType" uuid NOT NULL,
	"uidCategory" uuid,
	"uidDrillSchema" uuid,
	PRIMARY KEY ("dbid")
);

CREATE TABLE "wsr_wellbore" (
	"dbid" uuid NOT NULL,
	"uidWellPhase" uuid NOT NULL,
	"name" text,
	"uidLiquidationReason" uuid,
	PRIMARY KEY ("dbid")
);
-- Ключ записи настроек (InsertOrUpdate по userName, uidApp, key: WhatsNewDocumentController; общие настройки без userName — PivotDataService.SwitchOnIntegation)
CREATE UNIQUE INDEX "APP_settings_user_key" ON "APP_settings" ("userName", "uidApp", "key") NULLS NOT DISTINCT;
