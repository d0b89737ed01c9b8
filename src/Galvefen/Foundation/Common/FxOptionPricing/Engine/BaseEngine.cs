using Galvefen.Foundation.Common.FxOptionPricing.BasicAlgorithm;
using Galvefen.Foundation.Common.FxOptionPricing.Math;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Galvefen.Foundation.Common.FxOptionPricing.Engine
{
    using Math = System.Math;

    /// <summary>
    /// Greeks by central differences of the premium: Delta, Gamma on the underlying (F for engines priced off the
    /// forward, else S); Vega, Vanna, Volga per unit of vol; Rho_d, Rho_f per unit of rate, Rho both rates together;
    /// Theta per year of time passing.
    /// </summary>
    public abstract class BaseEngine : IPricingEngine
    {
        public abstract double CalPremium(FxArguments args);

        public void CalFxGreeks(FxArguments args, FxGreeks greeks)
        {
            double x = OnForward(args) ? args.F : args.S;
            double hs = x * 1e-4, hv = 1e-4, hr = 1e-4, ht = 1e-4;
            double p = Bump(args, 0, 0, 0, 0, 0);
            double up = Bump(args, hs, 0, 0, 0, 0);
            double dn = Bump(args, -hs, 0, 0, 0, 0);
            double vu = Bump(args, 0, hv, 0, 0, 0);
            double vd = Bump(args, 0, -hv, 0, 0, 0);
            greeks.Delta = (up - dn) / (2 * hs);
            greeks.Gamma = (up - 2 * p + dn) / (hs * hs);
            greeks.Vega = (vu - vd) / (2 * hv);
            greeks.Volga = (vu - 2 * p + vd) / (hv * hv);
            greeks.Vanna = (Bump(args, hs, hv, 0, 0, 0) - Bump(args, hs, -hv, 0, 0, 0)
                - Bump(args, -hs, hv, 0, 0, 0) + Bump(args, -hs, -hv, 0, 0, 0)) / (4 * hs * hv);
            double tl = Math.Min(ht, args.T);
            greeks.Theta = -(Bump(args, 0, 0, ht, 0, 0) - Bump(args, 0, 0, -tl, 0, 0)) / (ht + tl);
            greeks.Rho_d = (Bump(args, 0, 0, 0, hr, 0) - Bump(args, 0, 0, 0, -hr, 0)) / (2 * hr);
            greeks.Rho_f = (Bump(args, 0, 0, 0, 0, hr) - Bump(args, 0, 0, 0, 0, -hr)) / (2 * hr);
            greeks.Rho = (Bump(args, 0, 0, 0, hr, hr) - Bump(args, 0, 0, 0, -hr, -hr)) / (2 * hr);
        }

        /// <summary>
        /// True when the engine prices off the forward F (the payoff curves move F then).
        /// </summary>
        protected virtual bool OnForward(FxArguments args)
        {
            return false;
        }

        private double Bump(FxArguments args, double dx, double dv, double dt, double drd, double drf)
        {
            FxArguments a = args.Copy();
            if (OnForward(a))
                a.F += dx;
            else
                a.S += dx;
            a.V += dv;
            a.T += dt;
            a.rd += drd;
            a.rf += drf;
            return CalPremium(a);
        }

        protected static double N(double x)
        {
            return NormalDist.Cdf(x);
        }

        protected static bool IsCall(FxArguments args)
        {
            return GBlackScholesHelper.Phi(args.Type) > 0;
        }

        /// <summary>
        /// Time to expiry, kept above zero so that the closed forms take their limits at expiry.
        /// </summary>
        protected static double Years(FxArguments args)
        {
            return Math.Max(args.T, 1e-10);
        }
    }
}
