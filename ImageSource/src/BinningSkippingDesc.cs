using System;

namespace ImageSource
{
    /// <summary>
    /// One binning or skipping mode. ToString gives the list text, e.g. "Binning 2x" or
    /// "Skipping 2x4" when the factors differ; two modes are equal when their texts are.
    /// </summary>
    public class BinningSkippingDesc
    {
        public BinningSkippingDesc(int horizontal, int vertical, bool isBinning)
        {
            Horizontal = horizontal;
            Vertical = vertical;
            IsBinning = isBinning;
        }

        public int Horizontal { get; private set; }
        public int Vertical { get; private set; }
        public bool IsBinning { get; private set; }

        public override string ToString()
        {
            string factors = Horizontal == Vertical ? Horizontal + "x" : Horizontal + "x" + Vertical;
            return (IsBinning ? "Binning " : "Skipping ") + factors;
        }

        public override bool Equals(object obj)
        {
            var other = obj as BinningSkippingDesc;
            return other != null && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
