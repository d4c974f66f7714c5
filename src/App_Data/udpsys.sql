-- Схема базы udpsys (UdpContext): таблицы и столбцы с именами, как их отображают классы Crs.Db.

CREATE TABLE "udp_DashboardMailingSettings" (
	"id" serial NOT NULL,
	"idUser" integer,
	"idProfile" integer,
	"dataContent" text,
	PRIMARY KEY ("id")
);

CREATE TABLE "udp_IntegrationLog" (
	"id" uuid NOT NULL,
	"serviceId" uuid NOT NULL,
	"serviceName" text,
	"startDate" timestamp NOT NULL,
	"endDate" timestamp,
	"status" integer,
	"logInfo" text,
	"changes" text,
	PRIMARY KEY ("id")
);

CREATE TABLE "udp_Log" (
	"id" bigserial NOT NULL,
	"idModule" integer NOT NULL DEFAULT 0,
	"appId" uuid NOT NULL,
	"moduleName" text,
	"userName" text,
	"action" integer NOT NULL DEFAULT 0,
	"msgText" text,
	"errText" text,
	"timeEvent" timestamp NOT NULL,
	PRIMARY KEY ("id")
);

CREATE TABLE "udp_Modules" (
	"id" serial NOT NULL,
	"idf" uuid NOT NULL,
	"name" text,
	PRIMARY KEY ("id")
);

CREATE TABLE "udp_Profiles" (
	"id" serial NOT NULL,
	"name" text NOT NULL,
	"annotation" text,
	"uidCompany" uuid,
	PRIMARY KEY ("id")
);

CREATE TABLE "udp_UserProfiles" (
	"idUser" integer NOT NULL,
	"idProfile" integer NOT NULL,
	PRIMARY KEY ("idUser", "idProfile")
);

CREATE TABLE "udp_Users" (
	"id" serial NOT NULL,
	"name" text NOT NULL,
	"displayName" text,
	"beginDate" timestamp NOT NULL,
	"expiredDate" timestamp,
	PRIMARY KEY ("id")
);
-- Модули ИС (Crs.Db.CeresModule): записи журнала находят по ним свой модуль
INSERT INTO "udp_Modules" ("idf", "name") VALUES
	('8A83D981-0196-4207-9856-2E17383686CB', 'Церера'),
	('6AA84100-C443-4C04-B60D-BB73B3727C98', 'Служба интеграции'),
	('9FBCEFD2-33CB-4DA8-A040-972EA6C45E15', 'Интеграция договоров Lotus'),
	('2107171F-313C-41E9-8DE1-866D0801AA5B', 'Интеграция транзакций SAP'),
	('89BBB10C-27EF-4A2E-8FC3-6D00DAA81AF8', 'Интеграция ЭРА'),
	('2E8C3C6E-1CCD-422F-9576-00374E35409C', 'Интеграция НСИ'),
	('B519241A-7108-46D3-9A68-C5CA91E02264', 'Интеграция СМБ');
