namespace GraphicsGui
{
    using Rendering;
    using System.Collections.Generic;

    /// <summary> A layer of gadgets: paints its gadgets in the order they were added, each in the
    /// panel's coordinates. </summary>
    public class MyPanel : MyGadget
    {
        /// <summary> Constructor. </summary>
        public MyPanel() : base(string.Empty)
        {
            Gadgets = new List<MyGadget>();
        }

        /// <summary> Gets the gadgets of the panel. </summary>
        public List<MyGadget> Gadgets { get; private set; }

        /// <summary> Paints every gadget. </summary>
        /// <param name="renderer"> The renderer. </param>
        public override void OnPaint(IRenderer renderer)
        {
            foreach (var gadget in Gadgets)
            {
                gadget.OnPaint(renderer);
            }
        }

        /// <summary> Resets every gadget. </summary>
        /// <param name="renderer"> The renderer. </param>
        public override void Reset(IRenderer renderer)
        {
            foreach (var gadget in Gadgets)
            {
                gadget.Reset(renderer);
            }
        }
    }
}
