/*
 * Select returns Adbchoicesvalues rows matching a Condition; AdbChoices filters by
 * AdbchoicesShortname.
 */
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.Common;
using System.Collections.Generic;

namespace Galvefen.DAL.Interface
{
    public interface IAdbchoicesDALServer
    {
        GalvefenMsg<List<Adbchoicesvalues>> Select(Condition condition);
    }
}
