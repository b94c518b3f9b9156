/*
 * Tests the runtime helpers on memory from Module1.@new: vector resize, bounds-checked GetAt,
 * byte-wise comparison, the FFT and the three-equation solver. NewVector allocates each vector
 * struct and runs ConstructVector on it before any other call touches it.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class RuntimeTests
{
    private static T* NewVector<T>() where T : unmanaged
    {
        T* vector = (T*)Module1.@new((uint)sizeof(T));
        Module1.ConstructVector((std._Container_base_aux*)vector);
        return vector;
    }

    [Fact]
    public void ResizeKeepsTheContentFillsWithTheValueAndShrinksFromTheEnd()
    {
        DoubleVector* doubles = NewVector<DoubleVector>();
        Module1.InitializeBuffer(doubles, 2);
        // From [1.5, 1.5], setting index 1 to 3 and growing to 5 must keep [1.5, 3.0] and fill
        // three new slots with 2.5; shrinking to 1 drops from the end.
        Module1.Resize(doubles, 2, 1.5);
        *Module1.GetAt(doubles, 1) = 3.0;
        Module1.Resize(doubles, 5, 2.5);
        Assert.Equal(new[] { 1.5, 3.0, 2.5, 2.5, 2.5 }, new[] { *Module1.GetAt(doubles, 0), *Module1.GetAt(doubles, 1), *Module1.GetAt(doubles, 2), *Module1.GetAt(doubles, 3), *Module1.GetAt(doubles, 4) });
        Assert.True(Module1.GetCapacity(doubles) >= 5);
        Module1.Resize(doubles, 1);
        Assert.Equal(1u, Module1.GetSize(doubles));
        Assert.Equal(1.5, *Module1.GetAt(doubles, 0));

        PointerVector* pointers = NewVector<PointerVector>();
        Module1.InitializeBuffer(pointers, 1);
        Module1.Resize(pointers, 1, 7);
        // Without a fill value the new slots hold 0, giving [7, 0, 0].
        Module1.Resize(pointers, 3);
        Assert.Equal(new[] { 7, 0, 0 }, new[] { *(int*)Module1.GetAt(pointers, 0), *(int*)Module1.GetAt(pointers, 1), *(int*)Module1.GetAt(pointers, 2) });
        Module1.Resize(pointers, 0);
        Assert.Equal(0u, Module1.GetSize(pointers));
    }

    [Fact]
    public void GetAtTheSizeThrows()
    {
        DoubleVector* doubles = NewVector<DoubleVector>();
        Module1.InitializeBuffer(doubles, 0);
        Module1.Resize(doubles, 3);
        // Index 3 equals the size, so GetAt must throw ArgumentException, the exception
        // _invalid_parameter_noinfo raises.
        Assert.Throws<ArgumentException>(() => { Module1.GetAt(doubles, 3); });
    }

    [Fact]
    public void CompareBufferOrdersByBytesThenShorterFirst()
    {
        StringBuffer* buffer = (StringBuffer*)Module1.@new(28);
        *(int*)((nint)buffer + 24) = 0;
        // The strings start at offsets 0, 4, 7, 11 and 32. abc ties with itself, beats its prefix
        // ab and loses to abd since c < d; the 20-letter text loses to its t-to-u variant and
        // beats abc.
        fixed (byte* text = System.Text.Encoding.ASCII.GetBytes("abc\0ab\0abd\0abcdefghijklmnopqrst\0abcdefghijklmnopqrsu\0"))
        {
            sbyte* abc = (sbyte*)text;
            Module1.AssignBuffer(buffer, abc, 3);
            Assert.Equal(0, Module1.CompareBuffer(buffer, abc));
            Assert.True(Module1.CompareBuffer(buffer, abc + 4) > 0);
            Assert.True(Module1.CompareBuffer(buffer, abc + 7) < 0);
            Module1.AssignBuffer(buffer, abc + 11, 20);
            Assert.Equal(0, Module1.CompareBuffer(buffer, abc + 11));
            Assert.True(Module1.CompareBuffer(buffer, abc + 32) < 0);
            Assert.True(Module1.CompareBuffer(buffer, abc) > 0);
        }
    }

    [Fact]
    public void FastFourierTransformOfAnImpulseAndBack()
    {
        double* x = stackalloc double[8];
        double* y = stackalloc double[8];
        x[0] = 1.0;
        Module1.FastFourierTransform(1, 3, x, y);
        for (int k = 0; k < 8; k++)
        {
            // An impulse gives 0.5 in every bin, so eight ones give 8 × 0.5 = 4 at bin 0, matching
            // the form test.
            Assert.Equal(0.5, x[k], 12);
            Assert.Equal(0.0, y[k], 12);
        }

        double[] input = { 1, -2, 3, 0.5, 0, 4, -1, 2 };
        for (int k = 0; k < 8; k++)
        {
            x[k] = input[k];
            y[k] = 0;
        }

        Module1.FastFourierTransform(1, 3, x, y);
        // Direction −1 undoes direction 1, so the round trip must restore the input to 12 places
        // with a zero imaginary part.
        Module1.FastFourierTransform(-1, 3, x, y);
        for (int k = 0; k < 8; k++)
        {
            Assert.Equal(input[k], x[k], 12);
            Assert.Equal(0.0, y[k], 12);
        }
    }

    [Fact]
    public void SystemOfThreeEquationsGivesTheSumOfItsSolution()
    {
        Assert.Equal(6.0, Module1.RozwiazUkladTrzechRownanMetodaWyznacznikow(), 12);
    }
}
