/*
 * Keeps an in-memory map of interest rate vol cubes keyed by short name. Load fills it from the
 * injected DAL server, and Clear or UnLoad empties it. Lookups only read this map, so they return
 * nothing until Load has run.
 */
using Brivalin.Common;
using Brivalin.Common.Core;
using Galvefen.DAL.Interface.DX;
using Galvefen.Foundation.Condition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivalin.DX.Common.Option.VolCube
{
    public class IrVolCubeImpl:  IBaseData, IIrVolCube
    {
        Dictionary<string, Galvefen.Model.DX.Irvolcube> dicVolCube = new Dictionary<string, Galvefen.Model.DX.Irvolcube>();

        public IIrvolcubeDALServer IrvolcubeDALServer
        {
            get;set;
        }
        public void Load()
        {
            try
            {
                Condition condition = new Condition();
                condition.TableName = "Irvolcube";
                var result = IrvolcubeDALServer.Select(condition);
                if (Brivalin.Common.WebServicesHelper.CheckResult(result.Header, false) && result.Body != null)
                {
                    foreach (Galvefen.Model.DX.Irvolcube item in result.Body)
                    {
                        // The first row for a short name wins, and later duplicates are only
                        // logged. Load does not clear the map first, so calling it twice keeps the
                        // earlier rows and logs every reloaded name as existing.
                        if (!dicVolCube.ContainsKey(item.VolcubeShortname))
                        {
                            dicVolCube.Add(item.VolcubeShortname, item);
                        }
                        else
                        {
                            LogHelper.Error(string.Format("VolCube-{0} is exist.", item.VolcubeShortname));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from an unset DAL server, is logged and swallowed,
                // leaving whatever rows were added before the failure.
                LogHelper.Error(ex);
            }
        }
        public void Clear()
        {
            this.dicVolCube.Clear();
        }

        public List<Galvefen.Model.DX.Irvolcube> GetAllVolCube()
        {
            return this.dicVolCube.Values.ToList();
        }

        public Galvefen.Model.DX.Irvolcube GetVolCubeByShortname(string volcubeShortname)
        {
            Galvefen.Model.DX.Irvolcube volCube = null;
            // Null, empty or unknown names all yield null rather than throwing.
            if (!string.IsNullOrEmpty(volcubeShortname) && dicVolCube.ContainsKey(volcubeShortname))
                volCube = dicVolCube[volcubeShortname];
            return volCube;
        }

        public void UnLoad()
        {
            this.Clear();
        }

    }
}
