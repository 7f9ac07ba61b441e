using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BRARERIX.Image
{
    /// <summary>
    /// Line copies and the converter selector. The selector reads the ColorConvertFunction
    /// attributes of ColorConvertImpl's static methods and, for each source and destination pair,
    /// runs the highest optimisation level that is usable here: C needs the native library, SSE2
    /// and SSE4_1 also need the matching GetCPUFeatures bit. When the library or one of its entry
    /// points is missing, the next lower level is taken, down to the managed one.
    /// </summary>
    public static class ColorConversion
    {
        private const uint FeatureSSE2 = 0x02;
        private const uint FeatureSSE4_1 = 0x10;

        private static readonly object _lock = new object();

        /// <summary>
        /// Usable converters of each pair, best first. Null until first used.
        /// </summary>
        private static Dictionary<Tuple<ImageType, ImageType>, Action<ImageData, ImageData>[]> _converters;

        /// <summary>
        /// Copies lines rows of bytesPerLine bytes; row i is read at src + i * srcPitch and written
        /// at dst + i * dstPitch (a negative pitch walks the rows upwards).
        /// </summary>
        public static unsafe void CopyByLines(void* dst, int dstPitch, void* src, int srcPitch, int lines, int bytesPerLine)
        {
            byte* d = (byte*)dst;
            byte* s = (byte*)src;
            for (int i = 0; i < lines; i++)
            {
                Buffer.MemoryCopy(s + (long)srcPitch * i, d + (long)dstPitch * i, bytesPerLine, bytesPerLine);
            }
        }

        /// <summary>
        /// Converts src into dest (which must be at least as large as src) with the best usable
        /// converter for the two types.
        /// </summary>
        public static void Convert(ImageData dest, ImageData src)
        {
            var key = Tuple.Create(src.Type, dest.Type);
            while (true)
            {
                var candidates = GetConverters(src.Type, dest.Type);
                if (candidates.Length == 0)
                {
                    throw new NotSupportedException("No converter from " + src.Type + " to " + dest.Type + ".");
                }

                try
                {
                    candidates[0](dest, src);
                    return;
                }
                catch (Exception ex)
                {
                    if (!(ex is DllNotFoundException || ex is EntryPointNotFoundException))
                    {
                        throw;
                    }

                    // The call failed before touching a pixel: drop that level for good.
                    lock (_lock)
                    {
                        _converters[key] = candidates.Skip(1).ToArray();
                    }
                }
            }
        }

        private static Action<ImageData, ImageData>[] GetConverters(ImageType source, ImageType destination)
        {
            lock (_lock)
            {
                if (_converters == null)
                {
                    _converters = FindConverters();
                }

                Action<ImageData, ImageData>[] list;
                return _converters.TryGetValue(Tuple.Create(source, destination), out list) ? list : new Action<ImageData, ImageData>[0];
            }
        }

        private static Dictionary<Tuple<ImageType, ImageType>, Action<ImageData, ImageData>[]> FindConverters()
        {
            uint? features = GetNativeFeatures();
            var methods = typeof(ColorConvertImpl).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return methods
                .Select(m => new { Method = m, Attr = m.GetCustomAttribute<ColorConvertFunctionAttribute>() })
                .Where(x => x.Attr != null && IsUsable(x.Attr.Level, features))
                .GroupBy(x => Tuple.Create(x.Attr.Source, x.Attr.Destination))
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderByDescending(x => x.Attr.Level)
                          .Select(x => (Action<ImageData, ImageData>)Delegate.CreateDelegate(typeof(Action<ImageData, ImageData>), x.Method))
                          .ToArray());
        }

        /// <summary>
        /// features is null when the native library cannot be loaded.
        /// </summary>
        private static bool IsUsable(Algorithm.OptimizationLevel level, uint? features)
        {
            switch (level)
            {
                case Algorithm.OptimizationLevel.CSharp:
                    return true;
                case Algorithm.OptimizationLevel.C:
                    return features.HasValue;
                case Algorithm.OptimizationLevel.SSE2:
                    return features.HasValue && (features.Value & FeatureSSE2) != 0;
                case Algorithm.OptimizationLevel.SSE4_1:
                    return features.HasValue && (features.Value & FeatureSSE4_1) != 0;
                default:
                    return false;
            }
        }

        private static uint? GetNativeFeatures()
        {
            try
            {
                return NativeMethods.GetCPUFeatures();
            }
            catch (Exception ex)
            {
                if (!(ex is DllNotFoundException || ex is EntryPointNotFoundException))
                {
                    throw;
                }

                return null;
            }
        }

        static class NativeMethods
        {
            [DllImport("NativeFilterImpl.dll", CallingConvention = CallingConvention.Cdecl)]
            internal static extern uint GetCPUFeatures();
        }
    }
}
