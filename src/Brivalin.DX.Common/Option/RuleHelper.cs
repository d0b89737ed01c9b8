/*
 * Static helpers that choose which side of a bid/ask quote, spot or volatility, applies to an
 * option leg given its deal direction and call/put type. Where no rule matches, the string-flag
 * helpers fall back to the mid, or NaN when either side is NaN.
 */
using System;
using Galvefen.Foundation.Common.FxOptionPricing.Model;

namespace Brivalin.DX.Common.Option
{
    public class RuleHelper
    {
        /// <summary>
        /// The flag is matched case-insensitively on its first letter: buy call or sell put takes
        /// bid, sell call or buy put takes ask.
        /// </summary>
        public static double GetSpotPrice(DealDirection dealDirection, string callPutFlag, double bid, double ask)
        {
            double spotPrice = double.NaN;
            if (DealDirection.Buy.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("c"))
            {
                spotPrice = bid;
            }
            else if (DealDirection.Sell.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("c"))
            {
                spotPrice = ask;
            }
            else if (DealDirection.Buy.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("p"))
            {
                spotPrice = ask;
            }
            else if (DealDirection.Sell.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("p"))
            {
                spotPrice = bid;
            }
            else
            {
                // Reached for an unrecognised flag or direction; bid 1.10 and ask 1.12 give 1.11,
                // and a NaN side leaves NaN.
                if (!double.IsNaN(bid) && !double.IsNaN(ask))
                    spotPrice = (bid + ask) / 2;
            }

            return spotPrice;
        }

        /// <summary>
        /// Never falls back to the mid; it always returns bid or ask.
        /// </summary>
        public static double GetSpotPrice(DealDirection dealDirection, CallPut callPutFlag, double bid, double ask, BankClient bankClient)
        {
            double spotPrice = double.NaN;
            // BankBuyClientSell follows the same table as the string overload; any other
            // BankClient value inverts it, e.g. a buy call then takes ask.
            if (BankClient.BankBuyClientSell.Equals(bankClient))
            {
                if (DealDirection.Buy.Equals(dealDirection))
                {
                    spotPrice = CallPut.Call.Equals(callPutFlag) ? bid : ask;
                }
                else
                {
                    spotPrice = CallPut.Call.Equals(callPutFlag) ? ask : bid;
                }
            }
            else
            {
                if (DealDirection.Buy.Equals(dealDirection))
                {
                    spotPrice = !CallPut.Call.Equals(callPutFlag) ? bid : ask;
                }
                else
                {
                    spotPrice = !CallPut.Call.Equals(callPutFlag) ? ask : bid;
                }
            }

            return spotPrice;
        }

        /// <summary>
        /// Unlike the spot rule, the call/put type does not change the side here: buys take bid and
        /// sells take ask.
        /// </summary>
        public static double GetVolPrice(DealDirection dealDirection, string callPutFlag, double bid, double ask)
        {
            double volPrice = double.NaN;
            if (DealDirection.Buy.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("c"))
            {
                volPrice = bid;
            }
            else if (DealDirection.Sell.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("c"))
            {
                volPrice = ask;
            }
            else if (DealDirection.Buy.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("p"))
            {
                volPrice = bid;
            }
            else if (DealDirection.Sell.Equals(dealDirection) && callPutFlag.ToLower().StartsWith("p"))
            {
                volPrice = ask;
            }
            else
            {
                // Mid fallback for an unmatched flag or direction, NaN if either side is NaN.
                if (!double.IsNaN(bid) && !double.IsNaN(ask))
                    volPrice = (bid + ask) / 2;
            }

            return volPrice;
        }
    }
}
