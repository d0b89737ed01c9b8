namespace Brivalin.DX.Common.Option.Model
{
    /// <summary>
    /// DaysInfo
    /// </summary>
    public class DaysInfo
    {
        /// <summary>
        /// 交易对
        /// </summary>
        public string Pair { get; set; }

        /// <summary>
        /// 到期日类型
        /// </summary>
        public string MaturityclassesShortname { get; set; }

        /// <summary>
        /// 天数
        /// </summary>
        public int Days { get; set; }
    }
}
