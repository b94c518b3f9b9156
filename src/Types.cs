/*
 * Declares structs without fields whose only role is their size. sizeof gives the byte counts
 * passed to @new, and the distinct pointer types choose among Module1's overloads, such as the
 * Allocate, InitializeIterator and DestroyBuffer families.
 */
using System.Runtime.InteropServices;

// The native types of the module: empty structs of the 32-bit sizes, read and written at byte offsets.
namespace std
{
    /// <summary>
    /// ConstructVector places a vector's aux object at its offset 0; InitializeIterator resets and
    /// binds the iterator base.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Aux_cont { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Container_base_aux { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Iterator_base_aux { }
}

/// <summary>
/// A 16-byte point: x as a double at offset 0 and y at 8, as Form1 reads them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SizedBlock16 { }

/// <summary>
/// Every vector has its aux pointer at 0, first element at 12, end of elements at 16 and end of
/// capacity at 20.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct Point2DVector { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct DoubleVector { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct ParserVariableVector { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct OneArgFunctionVector { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct TwoArgFunctionVector { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct PointerVector { }

/// <summary>
/// The relays carry no data; they only choose the Allocate, Deallocate and UninitializedFill
/// overload for each element type.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayA { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayB { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayC { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayD { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayE { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct PointerRelayF { }

/// <summary>
/// An iterator holds its current element's address at offset 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct VectorIteratorBase { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct Point2DIterator { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct DoubleVectorIterator { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ParserVariableIterator { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct OneArgFunctionIterator { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct TwoArgFunctionIterator { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct PointerIterator { }

/// <summary>
/// DestroyBuffer releases the object whose address is at offset 0 of each of these.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NodeBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct NodeBufferHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LinkBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LinkBufferHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct HandleBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct HandleBufferHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct SlotBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct SlotBufferHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct EntryBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct EntryBufferHolder { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct IndexBuffer { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct IndexBufferHolder { }

/// <summary>
/// Characters lie inline from offset 4 (up to 15 plus a terminator) or on the heap at the address
/// stored at 4; the length is at 20 and the capacity at 24.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct StringBuffer { }

/// <summary>
/// The token at 568 is the last int of the 572 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 572)] internal struct TParser { }
/// <summary>
/// A variable entry: name of up to 15 bytes from offset 0, value as a double at 16.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct TParserZmiena { }
/// <summary>
/// A function entry: name bytes from offset 0, function pointer at 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct TParserFunkcja1P { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct TParserFunkcja2P { }
/// <summary>
/// A tree node, laid out as PushNode writes it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct TParser1Wyrazenie { }
