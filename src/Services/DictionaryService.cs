/*
 * Serves reference lists for the wellsite database as API model lists, each call opening its own
 * context from the caller's identity. Geological horizons come from two tables: the whole
 * REF_geo_horizon table, or CRS_ref_geological_horizon rows narrowed to one locality. Whole-table
 * loads pull every row into memory first and then map each row through the private converters. The
 * locality query builds its result objects inside the query itself. An empty table yields an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using LinqToDB;
using LinqToDB.Async;
using WSReport.Web.Model;
using Crs.Db;
using crs.Helpers;

namespace WSReport.Web.Services
{
    public class DictionaryService
    {
        public async Task<List<RefGeoHorizon>> GetRefGeoHorizonAsync(IIdentity identity)
        {
            // The await stays inside the using block, so the context is disposed only after the
            // rows are read.
            using (var ctx = CrsDataHelper.CreateWellsiteContext(identity))
            {
                // это крсовский справочник
                return (await ctx.REF_geo_horizon
                    .ToListAsync().ConfigureAwait(false))
                    .Select(RefGeoHorizonToApi).ToList();
            }
        }

        /// <summary>
        /// Это геологические горизонты в привязке к НГДУ
        /// ref_field
        /// </summary>
        public static async Task<List<RefGeoHorizon>> GetRefGeoHorizonAsync(IIdentity identity, Guid uidLocality)
        {
            // The filter follows each row's ref_field association and keeps rows whose
            // uidWSLocality equals uidLocality; the projection runs as part of the query, so no
            // converter is used here.
            using (var ctx = CrsDataHelper.CreateWellsiteContext(identity))
            {
                // это смб шный справочник из ref_field
                return await ctx.CRS_ref_geological_horizon
                    .Where(crsRefGeologicalHorizon => crsRefGeologicalHorizon.ref_field.uidWSLocality == uidLocality)
                    .Select(crsRefGeologicalHorizon => new RefGeoHorizon
                    {
                        Id = crsRefGeologicalHorizon.dbid,
                        Name = crsRefGeologicalHorizon.value,
                    }).ToListAsync().ConfigureAwait(false);
            }
        }

        public static async Task<List<RefWellCategory>> GetRefWellCategoriesAsync(IIdentity identity)
        {
            // Same pattern as the horizon list: fetch all rows, then map dbid and value in memory.
            using (var ctx = CrsDataHelper.CreateWellsiteContext(identity))
            {
                // из нашего крсовского справочника
                return (await ctx.REF_well_category
                    .ToListAsync().ConfigureAwait(false))
                    .Select(RefWellCategoryToApi).ToList();
            }
        }

        #region Converters

        /// <summary>
        /// The source column is name, but it fills Name on the API model, while the category
        /// converters read value.
        /// </summary>
        private static RefGeoHorizon RefGeoHorizonToApi(REF_geo_horizon refGeoHorizon)
        {
            return new RefGeoHorizon
            {
                Id = refGeoHorizon.dbid,
                Name = refGeoHorizon.name,
            };
        }

        private static RefWellCategory RefWellCategoryToApi(CRS_ref_geological_horizon crsRefGeologicalHorizon)
        {
            return new RefWellCategory
            {
                Id = crsRefGeologicalHorizon.dbid,
                Value = crsRefGeologicalHorizon.value,
            };
        }

        private static RefWellCategory RefWellCategoryToApi(REF_well_category refWellCategory)
        {
            return new RefWellCategory
            {
                Id = refWellCategory.dbid,
                Value = refWellCategory.value,
            };
        }

        #endregion
    }
}
