using System.Collections.Generic;

namespace Galvefen.Model.DX.PeSvr
{
    /// <summary>
    /// Date function request: the end date of each tenor from CALCDATE.
    /// </summary>
    public class FuncRequest
    {
        public string TYPE { get; set; }
        public string CALCDATE { get; set; }
        public string UNDERLYING { get; set; }
        public string DMC { get; set; }
        public string EMC { get; set; }
        public List<FuncReply> TENORLIST { get; set; }
    }

    public class FuncReply
    {
        public string TENOR { get; set; }
        public string ENDDATE { get; set; }
    }
}
