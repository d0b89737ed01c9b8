/*
 * Declares storage of Irvolcube records: Load fills it, Clear drops it, and lookups return all
 * cubes or one cube by short name.
 */
using Galvefen.Model.DX;
using System.Collections.Generic;

namespace Brivalin.DX.Common.Option.VolCube
{
    public interface IIrVolCube
    {
        /// <summary>
        /// 从数据库读取波动率立方体配置
        /// </summary>
        void Load();

        void Clear();

        List<Irvolcube> GetAllVolCube();

        Irvolcube GetVolCubeByShortname(string volcubeShortname);
    }
}
