/*
 * Static helpers for a kernel-streaming property set. Each call boxes a caller's struct as an
 * object and passes it to the set's Get, Set or QuerySupported together with its marshaled size,
 * so callers work with typed structs instead of raw buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace ImageSource.COM
{
    /// <summary>
    /// IKsPropertySet extensions
    /// </summary>
    /// <remarks>
    /// http://msdn.microsoft.com/en-us/library/dd775075.aspx
    /// </remarks>
    internal static class KsPropertySet
    {
        /// <summary>
        /// Support is judged only by whether QuerySupported returns without an exception. The flags
        /// it writes to Support are not inspected.
        /// </summary>
        public static bool IsPropertySetSupported(IKSPropertySet ps, System.Guid pset, int id )
        {
            try
            {
                uint Support = 0;
                ps.QuerySupported(ref pset, id, out Support);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Retrieves the current value of a generic property
        /// </summary>
        public static int Get<TStruct>(IKSPropertySet ps, Guid guid, int id, ref TStruct buffer)
        {
            // Marshal.SizeOf gives the unmanaged size, used as both the instance and the data
            // length. For COLOR_ENHANCE_PROP_S that is 24 + 6 × 4 = 48 bytes.
            var size = Marshal.SizeOf(buffer);

            object instance = buffer;
            int returned;
            ps.Get(ref guid, id, instance, size, instance, size, out returned);
            // Whatever the call leaves in the box is unboxed back into the caller's variable. The
            // return value is the byte count the set reports.
            buffer = (TStruct)instance;
            return returned;
        }
        /// <summary>
        /// Retrieves the current value of a generic property.
        /// </summary>
        public static TStruct Get<TStruct>(IKSPropertySet ps, Guid guid, int id)
        {
            TStruct buffer = default(TStruct);
            int size = Marshal.SizeOf(buffer);
            object instance = buffer;

            int returned;
            ps.Get(ref guid, id, instance, size, instance, size, out returned);
            char[] chars = new char[size/2];
            ps.Get(ref guid, id, chars, size, chars, size, out returned);
            return (TStruct)instance;
        }

        /// <summary>
        /// Sets the value of a generic property
        /// </summary>
        public static void Set<TStruct>(IKSPropertySet ps, Guid guid, int id, TStruct buffer)
        {
            int size = Marshal.SizeOf(buffer);
            object instance = buffer;
            ps.Set(ref guid, id, instance, size, instance, size);
        }

    }
}
