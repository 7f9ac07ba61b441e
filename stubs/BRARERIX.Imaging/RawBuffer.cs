// Stand-in for the camera SDK (BRARERIX.Imaging), not the maker's library: a small simulation
// of its cameras, driven by cameras.xml, so that the program runs without the SDK.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BRARERIX.Imaging
{
    /// <summary>
    /// Writes raw bytes into a buffer handed over as an object, the way a driver writes into the
    /// caller's memory. Without COM marshalling the object itself has to be filled in place.
    /// </summary>
    internal static class RawBuffer
    {
        /// <summary>
        /// Copies data into target and returns the number of bytes written (no more than the
        /// target's size). Primitive arrays are filled through Buffer.BlockCopy; boxed structs of
        /// value-type fields through their pinned memory; other boxed structs and formatted classes
        /// through Marshal.PtrToStructure.
        /// </summary>
        public static int Write(object target, byte[] data)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            var array = target as Array;
            if (array != null)
            {
                if (!array.GetType().GetElementType().IsPrimitive)
                    throw new ArgumentException("The buffer array must be of a primitive type.");
                int n = Math.Min(data.Length, Buffer.ByteLength(array));
                Buffer.BlockCopy(data, 0, array, 0, n);
                return n;
            }

            Type type = target.GetType();
            if (type.IsValueType && HasOnlyValueFields(type))
            {
                int n = Math.Min(data.Length, Marshal.SizeOf(type));
                var handle = GCHandle.Alloc(target, GCHandleType.Pinned);
                try
                {
                    Marshal.Copy(data, 0, handle.AddrOfPinnedObject(), n);
                }
                finally
                {
                    handle.Free();
                }
                return n;
            }

            int size = Marshal.SizeOf(type);
            IntPtr mem = Marshal.AllocHGlobal(size);
            try
            {
                // Start from the caller's contents so that bytes past the answer are kept.
                Marshal.StructureToPtr(target, mem, false);
                int n = Math.Min(data.Length, size);
                Marshal.Copy(data, 0, mem, n);
                if (type.IsValueType)
                {
                    object filled = Marshal.PtrToStructure(mem, type);
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        field.SetValue(target, field.GetValue(filled));
                }
                else
                {
                    Marshal.PtrToStructure(mem, target);
                }
                return n;
            }
            finally
            {
                // No DestroyStructure: the answer has overwritten whatever pointers it would free.
                Marshal.FreeHGlobal(mem);
            }
        }

        static bool HasOnlyValueFields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .All(f => f.FieldType.IsPrimitive || f.FieldType.IsPointer || f.FieldType.IsEnum
                    || (f.FieldType.IsValueType && HasOnlyValueFields(f.FieldType)));
        }
    }
}
