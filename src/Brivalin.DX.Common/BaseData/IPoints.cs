/*
 * Looks up every point record held for one pair, given its pair key.
 */
using Galvefen.Model.DX;
using System.Collections.Generic;

namespace Brivalin.DX.Common.BaseData
{
    public interface IPoints
    {
        List<Points> GetPoints(string pair);
    }
}
