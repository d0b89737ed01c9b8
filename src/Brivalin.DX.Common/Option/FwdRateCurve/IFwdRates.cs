/*
 * Sets forward-rate input, reads a forward rate by short name and value date, and clears the
 * stored data.
 */
namespace Brivalin.DX.Common.Option.FwdRateCurve
{
    public interface IFwdRate
    {
        int FwdRateSet(FwdPo fwdPo);

        double GetFwdRate(string shortname, string valDate);

        void Clear();
    }
}
