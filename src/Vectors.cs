/*
 * Provides the per-type storage operations behind the native vectors and the string buffer:
 * capacity limits by element size, allocation through @new and delete, filling by byte copy,
 * iterators that hold a raw element address, and a resize that both Resize overloads and PushBack
 * go through. The vectors all share one layout, so a single ResizeVector and FillBytes that take
 * an element size serve every type, and the typed overloads only supply that size. The string
 * buffer keeps short text inline and longer text on the heap, and AssignBuffer and GetCharacters
 * agree on which through the capacity field.
 */
using System;

// The MSVC-STL members of the six vectors (Point2D, Double, ParserVariable, OneArg, TwoArg, Pointer), their
// iterators and bases, and std::string's c_str, char_traits::length and out-of-range error.
internal partial class Module1
{
    /// <summary>
    /// Each limit is int.MaxValue divided by the element size, so the byte count fits an int:
    /// 134,217,727 points of 16 bytes, 268,435,455 doubles, 89,478,485 variables.
    /// </summary>
    internal static unsafe uint MaxSize(Point2DVector* vector)
    {
        return int.MaxValue / 16;
    }

    internal static unsafe uint MaxSize(DoubleVector* vector)
    {
        return int.MaxValue / 8;
    }

    internal static unsafe uint MaxSize(ParserVariableVector* vector)
    {
        return int.MaxValue / 24;
    }

    internal static unsafe uint MaxSize(OneArgFunctionVector* vector)
    {
        return int.MaxValue / 16;
    }

    internal static unsafe uint MaxSize(TwoArgFunctionVector* vector)
    {
        return int.MaxValue / 16;
    }

    internal static unsafe uint MaxSize(PointerVector* vector)
    {
        return int.MaxValue / 4;
    }

    internal static void ThrowVectorTooLong()
    {
        throw new InvalidOperationException("vector<T> too long");
    }

    /// <summary>
    /// The relay only selects the overload. The block is _Count times the element size, so 101
    /// points take 1616 bytes.
    /// </summary>
    internal static unsafe SizedBlock16* Allocate(PointerRelayA* relay, uint _Count)
    {
        return (SizedBlock16*)@new(_Count * 16);
    }

    internal static unsafe double* Allocate(PointerRelayB* relay, uint _Count)
    {
        return (double*)@new(_Count * 8);
    }

    internal static unsafe TParserZmiena* Allocate(PointerRelayC* relay, uint _Count)
    {
        return (TParserZmiena*)@new(_Count * 24);
    }

    internal static unsafe TParserFunkcja1P* Allocate(PointerRelayD* relay, uint _Count)
    {
        return (TParserFunkcja1P*)@new(_Count * 16);
    }

    internal static unsafe TParserFunkcja2P* Allocate(PointerRelayE* relay, uint _Count)
    {
        return (TParserFunkcja2P*)@new(_Count * 16);
    }

    internal static unsafe TParser1Wyrazenie** Allocate(PointerRelayF* relay, uint _Count)
    {
        return (TParser1Wyrazenie**)@new(_Count * 4);
    }

    /// <summary>
    /// _Count is ignored because delete frees the whole block that Allocate returned.
    /// </summary>
    internal static unsafe void Deallocate(PointerRelayA* relay, SizedBlock16* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe void Deallocate(PointerRelayB* relay, double* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe void Deallocate(PointerRelayC* relay, TParserZmiena* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe void Deallocate(PointerRelayD* relay, TParserFunkcja1P* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe void Deallocate(PointerRelayE* relay, TParserFunkcja2P* _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    internal static unsafe void Deallocate(PointerRelayF* relay, TParser1Wyrazenie** _Ptr, uint _Count)
    {
        delete(_Ptr);
    }

    // The elements of all six vectors are plain data: destroying a range has nothing to run.
    internal static unsafe void Destroy(SizedBlock16* _First, SizedBlock16* _Last, PointerRelayA* relay)
    {
    }

    internal static unsafe void DestroyRange(DoubleVector* vector, double* _First, double* _Last)
    {
    }

    internal static unsafe void DestroyRange(ParserVariableVector* vector, TParserZmiena* _First, TParserZmiena* _Last)
    {
    }

    internal static unsafe void DestroyRange(OneArgFunctionVector* vector, TParserFunkcja1P* _First, TParserFunkcja1P* _Last)
    {
    }

    internal static unsafe void DestroyRange(TwoArgFunctionVector* vector, TParserFunkcja2P* _First, TParserFunkcja2P* _Last)
    {
    }

    internal static unsafe void DestroyRange(PointerVector* vector, TParser1Wyrazenie** _First, TParser1Wyrazenie** _Last)
    {
    }

    /// <summary>
    /// Each overload passes its element size to FillBytes.
    /// </summary>
    internal static unsafe void UninitializedFill(SizedBlock16* _First, uint _Count, SizedBlock16* _Val, PointerRelayA* relay)
    {
        FillBytes(_First, _Count, _Val, 16);
    }

    internal static unsafe void UninitializedFill(double* _First, uint _Count, double* _Val, PointerRelayB* relay)
    {
        FillBytes(_First, _Count, _Val, 8);
    }

    internal static unsafe void UninitializedFill(TParserZmiena* _First, uint _Count, TParserZmiena* _Val, PointerRelayC* relay)
    {
        FillBytes(_First, _Count, _Val, 24);
    }

    internal static unsafe void UninitializedFill(TParserFunkcja1P* _First, uint _Count, TParserFunkcja1P* _Val, PointerRelayD* relay)
    {
        FillBytes(_First, _Count, _Val, 16);
    }

    internal static unsafe void UninitializedFill(TParserFunkcja2P* _First, uint _Count, TParserFunkcja2P* _Val, PointerRelayE* relay)
    {
        FillBytes(_First, _Count, _Val, 16);
    }

    internal static unsafe void UninitializedFill(TParser1Wyrazenie** _First, uint _Count, TParser1Wyrazenie** _Val, PointerRelayF* relay)
    {
        FillBytes(_First, _Count, _Val, 4);
    }

    /// <summary>
    /// Copies the size bytes at _Val into _Count elements from _First, each constructed in place.
    /// </summary>
    internal static unsafe void FillBytes(void* _First, uint _Count, void* _Val, uint size)
    {
        // With _Count 3 and size 16 the copies go to offsets 0, 16 and 32; the address
        // PlacementAllocate returns is the copy target.
        for (uint i = 0; i < _Count; i++)
        {
            Buffer.MemoryCopy(_Val, PlacementAllocate(size, (void*)((nint)_First + (int)(i * size))), size, size);
        }
    }

    /// <summary>
    /// Reset and bind come first; the element address then goes to offset 4, where loops compare it
    /// against the end iterator's.
    /// </summary>
    internal static unsafe void InitializeIterator(VectorIteratorBase* iterator, SizedBlock16* _Ptr, std._Container_base_aux* _Pvector)
    {
        ResetIterator((std._Iterator_base_aux*)iterator);
        BindIterator((std._Iterator_base_aux*)iterator, _Pvector);
        *(int*)((nint)iterator + 4) = (int)_Ptr;
    }

    /// <summary>
    /// Moves by _Off elements of 16 bytes, the size of a SizedBlock16; a negative _Off moves back.
    /// </summary>
    internal static unsafe void AdvanceIterator(VectorIteratorBase* iterator, int _Off)
    {
        *(int*)((nint)iterator + 4) += _Off * 16;
    }

    /// <summary>
    /// The typed iterators share the base layout, so each forwards with a cast.
    /// </summary>
    internal static unsafe void InitializeIterator(DoubleVectorIterator* iterator, double* _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)iterator, (SizedBlock16*)_Ptr, _Pvector);
    }

    internal static unsafe void InitializeIterator(ParserVariableIterator* iterator, TParserZmiena* _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)iterator, (SizedBlock16*)_Ptr, _Pvector);
    }

    internal static unsafe void InitializeIterator(OneArgFunctionIterator* iterator, TParserFunkcja1P* _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)iterator, (SizedBlock16*)_Ptr, _Pvector);
    }

    internal static unsafe void InitializeIterator(TwoArgFunctionIterator* iterator, TParserFunkcja2P* _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)iterator, (SizedBlock16*)_Ptr, _Pvector);
    }

    internal static unsafe void InitializeIterator(PointerIterator* iterator, TParser1Wyrazenie** _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)iterator, (SizedBlock16*)_Ptr, _Pvector);
    }

    /// <summary>
    /// Every buffer kind is released the same way, through the object at its offset 0.
    /// </summary>
    internal static unsafe void DestroyBuffer(NodeBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void DestroyBuffer(LinkBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void DestroyBuffer(HandleBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void DestroyBuffer(SlotBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void DestroyBuffer(EntryBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void DestroyBuffer(IndexBuffer* buffer)
    {
        ReleaseAux(buffer);
    }

    internal static unsafe void ReleaseAux(void* vector)
    {
        // Zeroing after delete makes the field read as empty rather than as the freed address.
        delete((void*)*(int*)vector);
        *(int*)vector = 0;
    }

    /// <summary>
    /// The constructor of every vector: its aux object, which points back at it, goes to offset 0. The caller's
    /// InitializeBuffer then sets up the storage.
    /// </summary>
    internal static unsafe void ConstructVector(std._Container_base_aux* vector)
    {
        *(int*)vector = (int)AttachContainer((std._Aux_cont*)@new((uint)sizeof(std._Aux_cont)), vector);
    }

    internal static unsafe void Resize(DoubleVector* vector, uint _Newsize, double _Val)
    {
        // Each overload forwards its element size: 8 for doubles, 4 for 32-bit node addresses.
        ResizeVector(vector, _Newsize, 8, &_Val);
    }

    internal static unsafe void Resize(PointerVector* vector, uint _Newsize, int _Val)
    {
        ResizeVector(vector, _Newsize, 4, &_Val);
    }

    internal static unsafe void PushBack(void* vector, uint size, void* _Val)
    {
        // The new size is the current count plus one: two 24-byte variables give 48 / 24 + 1 = 3,
        // and the new last element is a copy of _Val.
        ResizeVector(vector, (uint)(*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) / size + 1, size, _Val);
    }

    /// <summary>
    /// resize for a vector of size-byte elements: shrinking drops elements from the end; growing appends copies
    /// of _Val, after moving the content to new storage when the capacity is short.
    /// </summary>
    internal static unsafe void ResizeVector(void* vector, uint _Newsize, uint size, void* _Val)
    {
        // Growing a 16-byte vector from count 2 and capacity 2 to 3 allocates exactly 48 bytes,
        // copies 32, frees the old block and fills element 2. Capacity grows only to _Newsize, so
        // each PushBack past capacity reallocates.
        int first = *(int*)((nint)vector + 12);
        uint count = (uint)(*(int*)((nint)vector + 16) - first) / size;
        if ((uint)(*(int*)((nint)vector + 20) - first) / size < _Newsize)
        {
            // The old content is copied before its block is deleted, and first is updated so the
            // fill below writes into the new storage.
            int storage = (int)@new(_Newsize * size);
            Buffer.MemoryCopy((void*)first, (void*)storage, count * size, count * size);
            delete((void*)first);
            first = storage;
            *(int*)((nint)vector + 12) = first;
            *(int*)((nint)vector + 20) = first + (int)(_Newsize * size);
        }

        // When the size shrinks or stays the same nothing is filled; only the end address below
        // changes.
        if (count < _Newsize)
        {
            FillBytes((void*)(first + (int)(count * size)), _Newsize - count, _Val, size);
        }

        *(int*)((nint)vector + 16) = first + (int)(_Newsize * size);
    }

    /// <summary>
    /// The characters stand inline at offset 4 while the capacity at 24 is below 16, else at the address held there.
    /// </summary>
    internal static unsafe sbyte* GetCharacters(StringBuffer* buffer)
    {
        return *(int*)((nint)buffer + 24) < 16 ? (sbyte*)((nint)buffer + 4) : (sbyte*)*(int*)((nint)buffer + 4);
    }

    internal static unsafe uint StringLength(sbyte* _First)
    {
        // Counts the bytes before the first 0; the terminator is not counted.
        uint length = 0;
        while (_First[length] != 0)
        {
            length++;
        }

        return length;
    }

    internal static void ThrowInvalidPosition()
    {
        throw new ArgumentOutOfRangeException(null, "invalid string position");
    }

    /// <summary>
    /// Replaces the characters with _Count bytes from _Ptr and a terminating 0: inline up to 15, else in storage
    /// from @new.
    /// </summary>
    internal static unsafe void AssignBuffer(StringBuffer* buffer, sbyte* _Ptr, uint _Count)
    {
        // Heap storage left by an earlier long value is freed first, judged by the old capacity
        // before it is overwritten.
        if (*(int*)((nint)buffer + 24) >= 16)
        {
            delete((void*)*(int*)((nint)buffer + 4));
        }

        *(int*)((nint)buffer + 24) = _Count < 16 ? 15 : (int)_Count;
        // The capacity is set before GetCharacters runs because it decides inline versus heap. x*x
        // (3 bytes) stays inline with capacity 15, while cos(x*x*x*x*x - x) (18 bytes) gets 19
        // heap bytes and capacity 18.
        if (_Count >= 16)
        {
            *(int*)((nint)buffer + 4) = (int)@new(_Count + 1);
        }

        Buffer.MemoryCopy(_Ptr, GetCharacters(buffer), _Count, _Count);
        // ReadToken and StringLength both stop on this 0.
        GetCharacters(buffer)[_Count] = 0;
        *(int*)((nint)buffer + 20) = (int)_Count;
    }
}
