/*
 * Keeps rows per table name in insertion order; Add creates the table on first use and appends,
 * keeping duplicates. A table not held answers an empty list. A condition field that is not a
 * property of the row gives null and so never matches, and a null condition value compares as the
 * empty string. SelectAllSurfaceParams fills each list property of VolsurfaceParams with the rows
 * of the table named after that list's element type.
 */
using Galvefen.DAL.Interface;
using Galvefen.DAL.Interface.DataManager.StaticData;
using Galvefen.DAL.Interface.DataManager.StaticData.FxOptionPricing;
using Galvefen.DAL.Interface.DX;
using Galvefen.DAL.Interface.YuKon.StaticData;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.Common;
using Galvefen.Model.DataManager.StaticData;
using Galvefen.Model.DX;
using Galvefen.Model.YuKon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Stubs
{
    /// <summary>
    /// Stands in for the DAL servers (the database behind every Galvefen.DAL.Interface table server): one in-memory
    /// store of rows by table name (the row type's name), put in by its caller. Select answers the rows of
    /// Condition.TableName whose properties, by their string form, equal the value of every AndCondition
    /// (Equal is the only operator there is); the other calls answer from the same tables.
    /// </summary>
    public class TableStore : IPointsDALServer, IFxoPairDALServer, IFxoRefMktDALServer, IIrvolcubeDALServer,
        IIrvolcubeatmswapmnuldataDALServer, IIrvolcubeotmswapmnuldataDALServer, IIrvolcubecapvolmnuldataDALServer,
        IDxSwapcurveDALServer, IDxSwapmanualdataDALServer, IDxYieldcurvePropertyDALServer, IDxYieldcurveCurvedataDALServer,
        IDxYieldcurveDatavaluesDALServer, IVolsurfaceviewDALServer, IFloatingRatesDALServer, IPairquotesDALServer,
        IFuturesdataDALServer, IFutureshistdataDALServer, IHistoricalvolsettingDALServer, IAdbchoicesDALServer
    {
        private readonly Dictionary<string, List<object>> tables = new Dictionary<string, List<object>>();

        public void Add(string tableName, params object[] rows)
        {
            if (!tables.ContainsKey(tableName))
                tables.Add(tableName, new List<object>());
            tables[tableName].AddRange(rows);
        }

        public GalvefenMsg<List<T>> Select<T>(Condition condition)
        {
            return new GalvefenMsg<List<T>> { Body = Rows(condition.TableName).Where(r => condition.AndConditions.All(c => Field(r, c.Field) == c.Value + "")).Cast<T>().ToList() };
        }

        private List<object> Rows(string tableName)
        {
            return tables.ContainsKey(tableName) ? tables[tableName] : new List<object>();
        }

        private static string Field(object row, string name)
        {
            var p = row.GetType().GetProperty(name);
            return p == null ? null : p.GetValue(row) + "";
        }

        public GalvefenMsg<VolsurfaceParams> SelectAllSurfaceParams()
        {
            var vp = new VolsurfaceParams();
            foreach (var p in typeof(VolsurfaceParams).GetProperties())
            {
                var list = (IList)Activator.CreateInstance(p.PropertyType);
                foreach (var row in Rows(p.PropertyType.GetGenericArguments()[0].Name))
                    list.Add(row);
                p.SetValue(vp, list);
            }
            return new GalvefenMsg<VolsurfaceParams> { Body = vp };
        }

        public GalvefenMsg<List<Curves>> SelectAll()
        {
            return Select<Curves>(new Condition { TableName = "Curves" });
        }

        public GalvefenMsg<List<CurvesRates>> SelectCurveRatesValues(string curvesShortname, string flag)
        {
            var c = new Condition { TableName = "CurvesRates" };
            if (!string.IsNullOrEmpty(curvesShortname))
                c.AndCondition("CurvesShortname", curvesShortname);
            return Select<CurvesRates>(c);
        }

        GalvefenMsg<List<Points>> IPointsDALServer.Select(Condition c) => Select<Points>(c);
        GalvefenMsg<List<FxoPair>> IFxoPairDALServer.Select(Condition c) => Select<FxoPair>(c);
        GalvefenMsg<List<FxoRefMkt>> IFxoRefMktDALServer.Select(Condition c) => Select<FxoRefMkt>(c);
        GalvefenMsg<List<Irvolcube>> IIrvolcubeDALServer.Select(Condition c) => Select<Irvolcube>(c);
        GalvefenMsg<List<Irvolcubeatmswapmnuldata>> IIrvolcubeatmswapmnuldataDALServer.Select(Condition c) => Select<Irvolcubeatmswapmnuldata>(c);
        GalvefenMsg<List<Irvolcubeotmswapmnuldata>> IIrvolcubeotmswapmnuldataDALServer.Select(Condition c) => Select<Irvolcubeotmswapmnuldata>(c);
        GalvefenMsg<List<Irvolcubecapvolmnuldata>> IIrvolcubecapvolmnuldataDALServer.Select(Condition c) => Select<Irvolcubecapvolmnuldata>(c);
        GalvefenMsg<List<DxSwapcurve>> IDxSwapcurveDALServer.Select(Condition c) => Select<DxSwapcurve>(c);
        GalvefenMsg<List<DxSwapmanualdata>> IDxSwapmanualdataDALServer.Select(Condition c) => Select<DxSwapmanualdata>(c);
        GalvefenMsg<List<DxYieldcurveProperty>> IDxYieldcurvePropertyDALServer.Select(Condition c) => Select<DxYieldcurveProperty>(c);
        GalvefenMsg<List<DxYieldcurveCurvedata>> IDxYieldcurveCurvedataDALServer.Select(Condition c) => Select<DxYieldcurveCurvedata>(c);
        GalvefenMsg<List<DxYieldcurveDatavalues>> IDxYieldcurveDatavaluesDALServer.Select(Condition c) => Select<DxYieldcurveDatavalues>(c);
        GalvefenMsg<List<Pairquotes>> IPairquotesDALServer.Select(Condition c) => Select<Pairquotes>(c);
        GalvefenMsg<List<Futuresdata>> IFuturesdataDALServer.Select(Condition c) => Select<Futuresdata>(c);
        GalvefenMsg<List<Futureshistdata>> IFutureshistdataDALServer.Select(Condition c) => Select<Futureshistdata>(c);
        GalvefenMsg<List<Historicalvolsetting>> IHistoricalvolsettingDALServer.Select(Condition c) => Select<Historicalvolsetting>(c);
        GalvefenMsg<List<Adbchoicesvalues>> IAdbchoicesDALServer.Select(Condition c) => Select<Adbchoicesvalues>(c);
    }
}
