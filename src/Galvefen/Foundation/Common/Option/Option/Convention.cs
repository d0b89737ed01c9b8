namespace Galvefen.Foundation.Common.Option.Option
{
    /// <summary>
    /// Quote convention of a smile: AtmConv "DNS" (delta-neutral straddle) or "ATMF" (strike = forward),
    /// DeltaConv "Spot" (discounted by the foreign rate) or "Forward".
    /// </summary>
    public struct Convention
    {
        public string AtmConv;
        public string DeltaConv;
    }
}
