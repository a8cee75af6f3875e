/*
 * Stands in for ProcessHacker.Native's LocalMemoryAlloc, outside code that no package registry
 * serves: a block of native memory of a given size, freed on Dispose or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;

namespace ProcessHacker.Native
{
    public class LocalMemoryAlloc : IDisposable
    {
        private IntPtr _Memory;

        public LocalMemoryAlloc(int size)
        {
            _Memory = Marshal.AllocHGlobal(Math.Max(size, 1));
            Size = size;
        }

        ~LocalMemoryAlloc()
        {
            Dispose();
        }

        public IntPtr Memory
        {
            get { return _Memory; }
        }

        public int Size { get; private set; }

        public void Dispose()
        {
            if (_Memory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_Memory);
                _Memory = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
