// Stand-in for the Microsoft C runtime that the module was linked against: memcmp, sqrt, cos, the global
// operators new and delete, and _invalid_parameter_noinfo. The module keeps pointers in 4-byte ints, so
// @new hands out memory below 2 GB from one region mapped once at a low address.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private const int HeapBase = 0x10000000;
    private const int HeapSize = 0x20000000;
    private static int heapTop;
    private static long heapEnd;
    private static readonly Dictionary<uint, Stack<int>> freeBlocks = new Dictionary<uint, Stack<int>>();

    [DllImport("libc", EntryPoint = "mmap")]
    private static extern IntPtr Map(IntPtr address, UIntPtr length, int protection, int flags, int file, IntPtr offset);

    internal static unsafe int memcmp(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        for (uint i = 0; i < _Count; i++)
        {
            if (_First1[i] != _First2[i])
            {
                return (byte)_First1[i] - (byte)_First2[i];
            }
        }

        return 0;
    }

    internal static double sqrt(double x)
    {
        return Math.Sqrt(x);
    }

    internal static double cos(double x)
    {
        return Math.Cos(x);
    }

    /// <summary>
    /// Each block is preceded by 8 bytes that hold its rounded size, so that delete can put it on the free
    /// list of that size, from which a later request of the same size takes it.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        size = (size + 7) & ~7u;
        if (freeBlocks.TryGetValue(size, out Stack<int> blocks) && blocks.Count != 0)
        {
            return (void*)blocks.Pop();
        }

        if (heapTop == 0)
        {
            // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE.
            long region = (long)Map((IntPtr)HeapBase, (UIntPtr)HeapSize, 3, 0x4022, -1, IntPtr.Zero);
            if (region <= 0 || region + HeapSize > 0x80000000L)
            {
                throw new OutOfMemoryException("no memory below 2 GB for the native heap");
            }

            heapTop = (int)region;
            heapEnd = region + HeapSize;
        }

        if (heapTop + 8L + size > heapEnd)
        {
            throw new OutOfMemoryException("the native heap is exhausted");
        }

        *(uint*)heapTop = size;
        heapTop += 8 + (int)size;
        return (void*)(heapTop - (int)size);
    }

    internal static unsafe void delete(void* pointer)
    {
        if (pointer == null)
        {
            return;
        }

        uint size = *(uint*)((nint)pointer - 8);
        if (!freeBlocks.TryGetValue(size, out Stack<int> blocks))
        {
            freeBlocks[size] = blocks = new Stack<int>();
        }

        blocks.Push((int)pointer);
    }

    internal static void _invalid_parameter_noinfo()
    {
        throw new ArgumentException("invalid parameter passed to a C runtime function");
    }
}
