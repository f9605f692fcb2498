namespace PRIRONOR.Shared
{
    /// <summary>
    /// Anything that knows the multiplier from price to cost (e.g. 100 for an option contract).
    /// </summary>
    public interface ICostMult
    {
        double CostMultiplier { get; }
    }
}
