using System;
using System.Collections;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

using BRARERIX.Image;
using BRARERIX.Imaging;

namespace ImageSource
{
    public class FrameFilterContainer : FrameFilterImpl
    {
        private enum SensorType { X252, X250, x267, x264 };

        public event EventHandler<ImageReadyEventArgs> ImageAvailable;

        private SensorType Type = SensorType.X250;
        /// <summary>
        /// The checks are case-insensitive substring matches tried in order. A name that matches
        /// none of them counts as x267, and a null name throws.
        /// </summary>
        public FrameFilterContainer(string deviceName)
        {
            if (deviceName.ToLower().Contains("x250"))
            {
                Type = SensorType.X250;
                return;
            }
            if (deviceName.ToLower().Contains("x252"))
            {
                Type = SensorType.X252;
                return;
            }
            if (deviceName.ToLower().Contains("x264"))
            {
                Type = SensorType.x264;
                return;
            }
            Type = SensorType.x267;
        }

        ImageDescriptor _cachedInstance;
        static ImageDescriptor _srcCache;

        public override void GetSupportedInputTypes(ArrayList frameTypes)
        {
            FrameType ft = new FrameType();
            frameTypes.Add(ft);
        }

        /// <summary>
        /// The output format always equals the input format.
        /// </summary>
        public override bool GetTransformOutputTypes(FrameType inType, ArrayList outTypes)
        {
            outTypes.Add(inType);
            return true;
        }

        public override void NotifyStart(FrameType inType, FrameType outType)
        {
            base.NotifyStart(inType, outType);
        }

        public override void NotifyStop()
        {
            base.NotifyStop();
        }

        public override bool Transform(IFrame src, IFrame dest)
        {
            // With no listeners, the frame is neither tagged nor converted.
            if (ImageAvailable != null)
            {
                uint id = 0;
                byte[] param = new byte[256];
                // When the query fails, id stays 0, so untagged frames look the same as frames
                // from sensor 0.
                if (MediaSampleInfo.TryQueryRaw(src, 0x13370005u, out param))
                {
                    uint sampleInfo = BitConverter.ToUInt32(param, 0);
                        // The sensor index is a two-bit field, so id is always 0–3. X250 and X252
                        // read bits 22–23; every other type reads bits 20–21. For sampleInfo =
                        // 0x00D00000 this gives 3 on X250 and 1 on x264.
                        uint index = (sampleInfo >> 20) & 0x3;
                        if (Type == SensorType.X250)
                        {
                            index = (sampleInfo >> 22) & 0x3;
                        }
                        else if (Type == SensorType.X252)
                        {
                            index = (sampleInfo >> 22) & 0x3;
                        }
                        else if (Type == SensorType.x264)
                        {
                            index = (sampleInfo >> 20) & 0x3;
                            System.Console.WriteLine(index + "/" + Convert.ToString(sampleInfo, 2));
                        }
                        id = index;
                }

                ImageDescriptor srcDesc = ImageDescriptor.Adapt(src.GetIntPtr(),
                    src.FrameType.Width, src.FrameType.Height, src.FrameType.FourCC);
                srcDesc.ID = id;
                if (srcDesc.Type == ImageType.Y16)
                {
                    // Only Y16 frames are converted to RGB32, into this filter's own cache, so two
                    // cameras streaming at once never write each other's frames.
                    ImageDescriptor destDesc = ImageDescriptor.CreateCopy(ImageType.RGB32, srcDesc, ref _cachedInstance, true);
                    destDesc.ID = id;
                    ImageAvailable(this, new ImageReadyEventArgs(destDesc));
                }
                else
                    ImageAvailable(this, new ImageReadyEventArgs(srcDesc));
            }
            return false;
        }

        void SwapBuffers(ref IFrame tmpSrc, ref IFrame tmpDest)
        {
            IFrame tmp = tmpSrc;
            tmpSrc = tmpDest;
            tmpDest = tmp;
        }
    }
}
