using System.Collections.Generic;
using Galvefen.DAL.Interface;
using Galvefen.Foundation.Condition;
using Galvefen.Foundation.Message;
using Galvefen.Model.Common;

namespace Brivalin.Common.Data
{
    /// <summary>
    /// Reads a code table (rows of table Adbchoicesvalues by AdbchoicesShortname) through its DAL server on each call.
    /// </summary>
    public class AdbChoices : IAdbChoices
    {
        public IAdbchoicesDALServer IAdbchoicesDALServer { get; set; }

        public List<Adbchoicesvalues> GetAdbchoicesvalues(string name)
        {
            Condition cond = new Condition();
            cond.TableName = "Adbchoicesvalues";
            cond.AndCondition("AdbchoicesShortname", name, ConditionOperator.Equal);
            GalvefenMsg<List<Adbchoicesvalues>> msg = IAdbchoicesDALServer.Select(cond);
            if (WebServicesHelper.CheckResult(msg.Header, false) && msg.Body != null)
                return msg.Body;
            return new List<Adbchoicesvalues>();
        }
    }
}
