using System.Collections.Generic;
using Galvefen.Model.Common;

namespace Brivalin.Common.Data
{
    /// <summary>
    /// Code tables: the values listed under one table name (e.g. "HistoricalVolDays", "Month_Code").
    /// </summary>
    public interface IAdbChoices
    {
        List<Adbchoicesvalues> GetAdbchoicesvalues(string name);
    }

    public interface ITenor
    {
    }

    public interface IRic
    {
    }
}
