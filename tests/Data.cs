/*
 * Static helpers that seed the udpsys and wellsite databases through Site.Sql: the company tree,
 * users with profiles, and wells with drilling operations and costs. The static constructor
 * inserts the holding and both companies before any member is used, with ON CONFLICT DO NOTHING so
 * repeated runs keep the existing rows. AddWell creates the chain of locality, cluster, well, work
 * and summary row and returns its ids as a Well record, which AddDrilling and AddCosts take to
 * attach operations and costs to that work and well.
 */
namespace WSReport.Tests;

/// <summary>Строки, которые тесты кладут в базы: пользователи с профилями, ДЗО, скважины.</summary>
public static class Data
{
	// Холдинг и два участвующих ДЗО из src/Web.config (RootCompany, IncludedSmbDzo)
	public static readonly Guid Root = Guid.Parse("215F7C5B-8200-4243-8D53-6C525699603A");
	public static readonly Guid Dzo1 = Guid.Parse("946F7DC2-DA6C-49A2-97DD-0903912822EE");
	public static readonly Guid Dzo2 = Guid.Parse("3C24BB6E-101C-4EFB-BD7B-7CC82BED2FC2");

	/// <summary>
	/// Profile names for roles; they are given with a null company.
	/// </summary>
	public const string Admin = "Администратор";
	public const string PhysicReader = "Физика: чтение";
	public const string FinReader = "Финансы: чтение";

	/// <summary>
	/// Runs once, before the first use of any member, so every test that touches Data finds the
	/// companies present.
	/// </summary>
	static Data()
	{
		Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, name, \"fullName\") VALUES (@p0, 'Холдинг', 'ПАО «Холдинг»') ON CONFLICT DO NOTHING", Root);
		foreach (var (id, name, num) in new[] { (Dzo1, "ДЗО-1", 1), (Dzo2, "ДЗО-2", 2) })
		{
			Site.Sql("wellsite", "INSERT INTO \"REF_company\"(dbid, \"uidParent\", name, \"fullName\", \"abbrName\") VALUES (@p0, @p1, @p2, @p2 || ' полное', @p2) ON CONFLICT DO NOTHING", id, Root, name);
			// Each company also gets an operator row with the same id, which AddWell uses as the
			// work's operator.
			Site.Sql("wellsite", "INSERT INTO \"REF_operator\"(dbid, \"uidCompany\", num) VALUES (@p0, @p0, @p1) ON CONFLICT DO NOTHING", id, num);
		}
	}

	/// <summary>Пользователь udpsys с профилями: роль без компании или профиль компании (имя, компания).</summary>
	public static string User(DateTime? expired = null, params (string name, Guid? company)[] profiles)
	{
		// Names are unique per call, so tests can create users without clearing the table.
		var user = Site.Unique("user");
		// expired goes into expiredDate; null leaves the user without an expiry date.
		var userId = Site.Sql("udpsys", "INSERT INTO \"udp_Users\"(name, \"displayName\", \"beginDate\", \"expiredDate\") VALUES (@p0, @p1, '2020-01-01', @p2) RETURNING id", user, "Имя " + user, expired);
		foreach (var (name, company) in profiles)
		{
			// IS NOT DISTINCT FROM makes a null company match a null company, so a role profile is
			// reused instead of being inserted again; if no profile is found, the insert creates
			// it.
			var profileId = Site.Sql("udpsys", "SELECT id FROM \"udp_Profiles\" WHERE name = @p0 AND \"uidCompany\" IS NOT DISTINCT FROM @p1", name, company)
				?? Site.Sql("udpsys", "INSERT INTO \"udp_Profiles\"(name, \"uidCompany\") VALUES (@p0, @p1) RETURNING id", name, company);
			Site.Sql("udpsys", "INSERT INTO \"udp_UserProfiles\"(\"idUser\", \"idProfile\") VALUES (@p0, @p1)", userId, profileId);
		}
		return user;
	}

	/// <summary>
	/// Convenience overload for a user without an expiry date.
	/// </summary>
	public static string User(params (string name, Guid? company)[] profiles) => User(null, profiles);

	/// <summary>
	/// Gtm is the work id that the API URLs take; WellId, Cluster and Locality are the ids the
	/// filters and summary row use.
	/// </summary>
	public record Well(Guid Gtm, Guid WellId, Guid Cluster, Guid Locality, string Name);

	/// <summary>Скважина ДЗО: месторождение, куст, скважина, работа на ней и строка СМБ.</summary>
	public static Well AddWell(Guid dzo, DateTime? drillBegin = null, DateTime? drillEnd = null, bool isCluster = true)
	{
		// The well name is unique, and the locality and cluster are named from it with "М-" and
		// "К-", which is how tests predict sort order.
		var name = Site.Unique("w");
		var (locality, cluster, well, gtm) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
		Site.Sql("wellsite", "INSERT INTO \"REF_locality\"(dbid, name) VALUES (@p0, @p1)", locality, "М-" + name);
		Site.Sql("wellsite", "INSERT INTO \"REF_well_cluster\"(dbid, \"uidLocality\", name, \"isCluster\") VALUES (@p0, @p1, @p2, @p3)", cluster, locality, "К-" + name, isCluster);
		Site.Sql("wellsite", "INSERT INTO \"REF_well\"(dbid, \"uidCluster\", name) VALUES (@p0, @p1, @p2)", well, cluster, name);
		// The work type starts as Guid.Empty; AddDrilling sets it later.
		Site.Sql("wellsite", "INSERT INTO \"wsr_well_work\"(dbid, \"uidWell\", \"uidOperator\", name, \"uidType\") VALUES (@p0, @p1, @p2, @p3, @p4)", gtm, well, dzo, name, Guid.Empty);
		// The company name is copied into dzoName by a subquery on REF_company, so the company row
		// must already exist.
		Site.Sql("wellsite", "INSERT INTO \"CRS_smb_well\"(dbid, \"uidSmbGtm\", \"uidSmbWell\", \"uidSmbCompany\", \"uidSmbLocality\", \"uidSmbCluster\", \"dzoName\", \"localityName\", \"clusterName\", \"wellName\", \"drillBeginActual\", \"drillEndActual\") " +
			"VALUES (@p0, @p1, @p2, @p3, @p4, @p5, (SELECT name FROM \"REF_company\" WHERE dbid = @p3), @p6, @p7, @p8, @p9, @p10)",
			Guid.NewGuid(), gtm, well, dzo, locality, cluster, "М-" + name, "К-" + name, name, drillBegin, drillEnd);
		return new Well(gtm, well, cluster, locality, name);
	}

	/// <summary>Операция бурения работы скважины (вид ЭБ): проходка, баланс времени (с), инцидент с причиной (НПВ).</summary>
	public static void AddDrilling(Well w, DateTime time, float? penetration, double seconds, Guid? lostReason = null)
	{
		// One fresh id per inserted row; they are passed as @p1 to @p9, after the work id in @p0.
		var id = Enumerable.Range(0, 10).Select(_ => Guid.NewGuid()).ToArray();
		// Sets the work's type and then builds the chain complex, stage, drill stage, fact,
		// activity, drill activity, wellbore, base work and time balance; each row points at the
		// id of the one before.
		Site.Sql("wellsite", "UPDATE \"wsr_well_work\" SET \"uidType\" = 'C14EED9F-E6E2-49ED-829E-7968664A6151' WHERE dbid = @p0;" +
			"INSERT INTO \"wsr_complex\"(dbid, \"uidWellPhase\", \"uidType\") VALUES (@p1, @p0, @p1);" +
			"INSERT INTO \"wsr_stage\"(dbid, \"uidComplex\") VALUES (@p2, @p1);" +
			"INSERT INTO \"wsr_drill_stage\"(dbid, \"uidStage\") VALUES (@p3, @p2);" +
			"INSERT INTO \"wsr_drill_stage_fact\"(dbid, \"uidDrillStage\") VALUES (@p4, @p3);" +
			"INSERT INTO \"wsr_activity\"(dbid, \"timeBegin\") VALUES (@p5, @p10);" +
			"INSERT INTO \"wsr_drill_activity\"(dbid, \"uidDrillStageFact\", \"uidActivity\") VALUES (@p6, @p4, @p5);" +
			"INSERT INTO \"wsr_wellbore\"(dbid, \"uidWellPhase\") VALUES (@p7, @p0);" +
			(lostReason == null ? "" : "INSERT INTO \"wsr_losttime_incident\"(dbid, \"uidReason\") VALUES (@p9, @p13);") +
			"INSERT INTO \"wsr_drill_base_work\"(dbid, \"uidDrillActivity\", \"uidWellbore\", \"uidIncident\", penetration) VALUES (@p8, @p6, @p7, " + (lostReason == null ? "NULL" : "@p9") + ", @p11);" +
			"INSERT INTO \"wsr_drill_time_balance\"(dbid, \"uidDrillBaseWork\", duration) VALUES (@p9, @p8, @p12)",
			w.Gtm, id[1], id[2], id[3], id[4], id[5], id[6], id[7], id[8], id[9], time, penetration, seconds, lostReason ?? Guid.Empty);
	}

	/// <summary>Затраты скважины: проводка SAP по её СПП-элементу, позиция наряд-заказа (цена 3) с плановой стоимостью plan и суточные суммы факта скважины.</summary>
	public static void AddCosts(Well w, DateTime sapDate, decimal sap, double plan, params (DateTime day, double amount)[] days)
	{
		// The SAP transaction joins the well through a unique SPP element string, and the same
		// nzWell id fills both the well and stage references of the position link.
		var (spp, nzWell, pos, p2s) = (Site.Unique("spp"), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
		// Parameters: @p5 is the posting date, @p6 the SAP amount and @p7 the planned value.
		Site.Sql("wellsite", "UPDATE \"CRS_smb_well\" SET \"uidNarZakazWell\" = @p1 WHERE \"uidSmbGtm\" = @p0;" +
			"INSERT INTO \"CRS_sap_spp\"(\"uidSpp\", \"uidSmbGtm\") VALUES (@p2, @p0);" +
			"INSERT INTO \"CRS_sap_transaction\"(dbid, \"WorkBreakdownStructure\", \"PostingDate\", \"Ammount\") VALUES (gen_random_uuid(), @p2, @p5, @p6);" +
			"INSERT INTO \"TblNarZakazPosition\"(dbid, \"uidNarZakaz\", price, \"timeCreation\", \"timeEditing\") VALUES (@p3, @p1, 3, now(), now());" +
			"INSERT INTO \"TblNarZakazPosition2Stage\"(dbid, \"uidNarZakazPosition\", \"uidNarZakazWell\", \"uidNarZakazStage\", \"positionValue\", \"timeCreation\", \"timeEditing\") VALUES (@p4, @p3, @p1, @p1, @p7, now(), now())",
			w.Gtm, nzWell, spp, pos, p2s, sapDate, sap, plan);
		// Each daily fact amount is stored split into year, month and day, linked to the position
		// link and the well.
		foreach (var (day, amount) in days)
			Site.Sql("wellsite", "INSERT INTO \"TblNarZakazPositionDay\"(dbid, \"uidNarZakazPosition2Stage\", \"uidSmbWell\", year, month, day, amount, \"timeCreation\", \"timeEditing\") " +
				"VALUES (gen_random_uuid(), @p0, @p1, @p2, @p3, @p4, @p5, now(), now())", p2s, w.WellId, day.Year, day.Month, day.Day, amount);
	}
}
