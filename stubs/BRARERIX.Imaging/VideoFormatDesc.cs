// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
namespace BRARERIX.Imaging
{
    /// <summary>How a video format of the open camera is produced from the sensor: its binning and skipping factors (1 = none).</summary>
    public class VideoFormatDesc
    {
        internal VideoFormatDesc(FormatDescription description)
        {
            Name = description.Name;
            BinningFactorHorizontal = description.BinningH;
            BinningFactorVertical = description.BinningV;
            SkippingFactorHorizontal = description.SkippingH;
            SkippingFactorVertical = description.SkippingV;
        }

        /// <summary>The name of the video format it describes.</summary>
        internal string Name { get; private set; }
        public int BinningFactorHorizontal { get; private set; }
        public int BinningFactorVertical { get; private set; }
        public int SkippingFactorHorizontal { get; private set; }
        public int SkippingFactorVertical { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
