namespace Brivalin.DX.Common.Option.HisVolCurve
{
    /// <summary>
    /// HisVolImpl
    /// </summary>
    public class HisVolImpl : BaseHisVolImpl
    {
    }
}
