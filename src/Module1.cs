/*
 * Provides static helpers for a numerical-methods program: arithmetic on 2D points stored as two
 * doubles, an in-place radix-2 FFT, a three-equation Cramer's rule example, and trapezoid
 * integration through function pointers. A recursive-descent routine evaluates sums and
 * differences and records each operator on a parser reached by raw byte offsets. A family of
 * overloads manages growable arrays in raw memory. Each such array keeps an allocator relay at
 * offset 8, and pointers to the first element, one past the last element and the end of storage at
 * offsets 12, 16 and 20. Main starts the Windows Forms UI with Form1.
 */
using System;
using System.Windows.Forms;
using CalkowanieNumeryczne;

internal partial class Module1
{
    /// <summary>
    /// Delegates to memcmp, so the result is negative, zero or positive according to the first
    /// differing byte among the first _Count bytes; a _Count of zero always gives 0.
    /// </summary>
    internal static unsafe int CompareBytes(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        return memcmp(_First1, _First2, _Count);
    }

    /// <summary>
    /// Stores the container address as a 32-bit int in the first four bytes of aux. GetContainer
    /// reads it back, so the pair only round-trips addresses that fit in 32 bits.
    /// </summary>
    internal static unsafe std._Aux_cont* AttachContainer(std._Aux_cont* aux, std._Container_base_aux* _Pcont)
    {
        *(int*)aux = (int)_Pcont;
        return aux;
    }

    /// <summary>
    /// Reverses AttachContainer by reinterpreting the stored int as a container pointer; a zeroed
    /// aux yields a null pointer.
    /// </summary>
    internal static unsafe std._Container_base_aux* GetContainer(std._Aux_cont* aux)
    {
        std._Container_base_aux* pcont = (std._Container_base_aux*)(*(int*)aux);
        return pcont;
    }

    internal static unsafe std._Container_base_aux* AsContainerBase(std._Container_base_aux* _Pcont)
    {
        return _Pcont;
    }

    internal static unsafe void ReleaseContainer(std._Container_base_aux* _Pcont)
    {
    }

    /// <summary>
    /// Zeroing the first int marks the iterator as unbound, which IsIteratorSet then reports as
    /// false.
    /// </summary>
    internal static unsafe std._Iterator_base_aux* ResetIterator(std._Iterator_base_aux* iterator)
    {
        *(int*)iterator = 0;
        return iterator;
    }

    /// <summary>
    /// Copies the container's first int into the iterator. Two iterators bound to the same
    /// container therefore compare equal in IteratorsEqual.
    /// </summary>
    internal static unsafe void BindIterator(std._Iterator_base_aux* iterator, std._Container_base_aux* _Pcont)
    {
        *(int*)iterator = *(int*)_Pcont;
    }

    /// <summary>
    /// Equality looks only at the first int of each iterator, so any other state they carry is
    /// ignored.
    /// </summary>
    internal static unsafe bool IteratorsEqual(std._Iterator_base_aux* iterator, std._Iterator_base_aux* _Other)
    {
        return *(int*)iterator == *(int*)_Other;
    }

    internal static unsafe bool IsIteratorSet(std._Iterator_base_aux* iterator)
    {
        return 0 != *(int*)iterator;
    }

    /// <summary>
    /// Placement-style allocation: size is ignored and the caller-supplied address is returned, so
    /// the caller owns that memory. The matching delete below does nothing.
    /// </summary>
    internal static unsafe void* PlacementAllocate(uint size, void* _Where)
    {
        return _Where;
    }

    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Set to 32 by the static constructor and not otherwise changed here.
    /// </summary>
    internal static int WordBits;

    /// <summary>
    /// Runs before any static member of Module1 is used, so WordBits is already 32 on first access.
    /// </summary>
    static Module1()
    {
        SetDefaultWordBits();
    }

    internal static void SetDefaultWordBits()
    {
        WordBits = 32;
    }

    /// <summary>
    /// A SizedBlock16 holds x as a double at byte 0 and y as a double at byte 8. The point helpers
    /// below all write through these two offsets and return the destination pointer, so calls can
    /// be chained.
    /// </summary>
    internal static unsafe SizedBlock16* SetZeroPoint(SizedBlock16* point)
    {
        *(double*)point = 0.0;
        *(double*)((nint)point + 8) = 0.0;
        return point;
    }

    internal static unsafe SizedBlock16* SetPoint(SizedBlock16* point, double px, double py)
    {
        *(double*)point = px;
        *(double*)((nint)point + 8) = py;
        return point;
    }

    internal static unsafe SizedBlock16* CopyPoint(SizedBlock16* point, SizedBlock16* P)
    {
        *(double*)point = *(double*)P;
        *(double*)((nint)point + 8) = *(double*)((nint)P + 8);
        return point;
    }

    /// <summary>
    /// Works in place: the destination is overwritten with its own sum with A. For example (1, 2)
    /// plus (3, 4) leaves (4, 6) in point.
    /// </summary>
    internal static unsafe SizedBlock16* AddPoint(SizedBlock16* point, SizedBlock16* A)
    {
        *(double*)point += *(double*)A;
        *(double*)((nint)point + 8) += *(double*)((nint)A + 8);
        return point;
    }

    internal static unsafe SizedBlock16* SubtractPoint(SizedBlock16* point, SizedBlock16* A)
    {
        *(double*)point -= *(double*)A;
        *(double*)((nint)point + 8) -= *(double*)((nint)A + 8);
        return point;
    }

    internal static unsafe SizedBlock16* AssignPoint(SizedBlock16* point, SizedBlock16* A)
    {
        *(double*)point = *(double*)A;
        *(double*)((nint)point + 8) = *(double*)((nint)A + 8);
        return point;
    }

    /// <summary>
    /// Both sums are computed as arguments before SetPoint writes, so point may be the same block
    /// as A or B.
    /// </summary>
    internal static unsafe SizedBlock16* SumPoints(SizedBlock16* point, SizedBlock16* A, SizedBlock16* B)
    {
        SetPoint(point, *(double*)A + *(double*)B, *(double*)((nint)A + 8) + *(double*)((nint)B + 8));
        return point;
    }

    internal static unsafe SizedBlock16* DifferencePoints(SizedBlock16* point, SizedBlock16* A, SizedBlock16* B)
    {
        SetPoint(point, *(double*)A - *(double*)B, *(double*)((nint)A + 8) - *(double*)((nint)B + 8));
        return point;
    }

    /// <summary>
    /// Multiplies each coordinate of B by a, for example 2 times (1.5, -3) gives (3, -6). Point may
    /// alias B because the products are computed before the write.
    /// </summary>
    internal static unsafe SizedBlock16* ScalePoint(SizedBlock16* point, double a, SizedBlock16* B)
    {
        SetPoint(point, a * *(double*)B, a * *(double*)((nint)B + 8));
        return point;
    }

    /// <summary>
    /// In-place radix-2 FFT over 2^pot complex values held as separate real (x) and imaginary (y)
    /// arrays. A bit-reversal reorder is followed by pot butterfly passes. dir chooses the sign of
    /// the twiddle sine and the final scaling, and any dir other than 1 or -1 leaves the output
    /// unscaled.
    /// </summary>
    internal static unsafe void FastFourierTransform(int dir, int pot, double* x, double* y)
    {
        // With pot = 3, count is 8 and half is 4; both arrays must hold at least count doubles.
        int count = 1 << pot;
        int half = count >> 1;
        int j = 0;
        // Builds the bit-reversed index j incrementally. For count 8 the swaps are 1↔4 and 3↔6.
        // The i < j test swaps each pair once. The last index reverses to itself, so the loop
        // stops at count - 1.
        for (int i = 0; i < count - 1; i++)
        {
            if (i < j)
            {
                double tempX = *(double*)((nint)x + i * 8);
                double tempY = *(double*)((nint)y + i * 8);
                *(double*)((nint)x + i * 8) = *(double*)((nint)x + j * 8);
                *(double*)((nint)y + i * 8) = *(double*)((nint)y + j * 8);
                *(double*)((nint)x + j * 8) = tempX;
                *(double*)((nint)y + j * 8) = tempY;
            }
            // Adds one to j in reversed bit order: set bits are cleared from the top down until a
            // clear bit is found, and then that bit is set. For example, j = 6 (110) becomes 1
            // (001).
            int bit = half;
            while (bit <= j)
            {
                j -= bit;
                bit >>= 1;
            }
            j += bit;
        }
        // The twiddle step starts at angle pi (cos -1, sin 0). For the first pass, with span 2,
        // only the unit twiddle is used.
        double cosine = -1.0;
        double sine = 0.0;
        int step = 1;
        int level = 0;
        while (level < pot)
        {
            int halfStep = step;
            step <<= 1;
            // The twiddle restarts at 1 + 0i for each pass and is rotated by (cosine, sine) after
            // each group of butterflies.
            double wr = 1.0;
            double wi = 0.0;
            j = 0;
            while (j < halfStep)
            {
                // Combines each pair that lies halfStep apart with the current twiddle. The lower
                // element gets the sum and the upper gets the difference, so each pair is
                // overwritten in place.
                int position = j;
                while (position < count)
                {
                    int index = position + halfStep;
                    double tr = wr * *(double*)((nint)x + index * 8) - wi * *(double*)((nint)y + index * 8);
                    double ti = wr * *(double*)((nint)y + index * 8) + wi * *(double*)((nint)x + index * 8);
                    *(double*)((nint)x + index * 8) = *(double*)((nint)x + position * 8) - tr;
                    *(double*)((nint)y + index * 8) = *(double*)((nint)y + position * 8) - ti;
                    *(double*)((nint)x + position * 8) += tr;
                    *(double*)((nint)y + position * 8) += ti;
                    position += step;
                }
                // The twiddle is multiplied by the step rotation as a complex product. nextWr
                // holds the new real part so the old wr is still available for the imaginary part.
                double nextWr = wr * cosine - wi * sine;
                wi = wr * sine + wi * cosine;
                wr = nextWr;
                j++;
            }
            // Half-angle formulas halve the step angle for the next pass. From cos -1 they give
            // sin 1 and cos 0, a quarter turn for the span-4 pass. For dir 1 the sine is negated,
            // which reverses the rotation direction.
            sine = sqrt((1.0 - cosine) / 2.0);
            if (dir == 1)
            {
                sine = 0.0 - sine;
            }
            cosine = sqrt((1.0 + cosine) / 2.0);
            level++;
        }
        // For dir 1 every output value is halved.
        if (dir == 1)
        {
            for (int k = 0; k < count; k++)
            {
                *(double*)((nint)x + k * 8) = *(double*)((nint)x + k * 8) * 0.5;
                *(double*)((nint)y + k * 8) = *(double*)((nint)y + k * 8) * 0.5;
            }
        }

        // Only dir -1 continues to the normalising pass below.
        if (dir != -1)
        {
            return;
        }

        // Divides by count / 2. For example, with count 8 every value is divided by 4.
        for (int m = 0; m < count; m++)
        {
            *(double*)((nint)x + m * 8) = *(double*)((nint)x + m * 8) / (0.5 * count);
            *(double*)((nint)y + m * 8) = *(double*)((nint)y + m * 8) / (0.5 * count);
        }
    }

    /// <summary>
    /// Solves a fixed 3×3 system by Cramer's rule. The coefficient rows are (w, v, x), (b, y, c)
    /// and (z, e, f), and the right-hand side is (a, d, zmienna). The method returns the sum of the
    /// three unknowns.
    /// </summary>
    internal static double RozwiazUkladTrzechRownanMetodaWyznacznikow()
    {
        double w = 1.0;
        double v = 1.0;
        double x = 1.0;
        double a = 6.0;
        double b = 2.0;
        double y = 1.0;
        double c = 1.0;
        double d = 8.0;
        double z = 1.0;
        double e = 2.0;
        double f = 4.0;
        double zmienna = 11.0;
        // Sarrus expansion of the coefficient determinant: 4 + 1 + 4 - 1 - 2 - 8 = -2. The next
        // three lines replace columns 1, 2 and 3 by the right-hand side and give -4, -7 and -1.
        double As = w * y * f + v * c * z + x * b * e - x * y * z - c * e * w - f * v * b;
        double xs = a * y * f + v * c * zmienna + x * d * e - x * y * zmienna - c * e * a - f * v * d;
        double zs = w * d * f + a * c * z + x * b * zmienna - x * d * z - c * zmienna * w - f * a * b;
        double bs = w * y * zmienna + v * d * z + a * b * e - a * y * z - d * e * w - zmienna * v * b;
        // Each numerator is divided by the determinant -2, which gives 2, 3.5 and 0.5, so the
        // method returns 6. A zero determinant would make these divisions infinite or NaN.
        xs /= As;
        zs /= As;
        bs /= As;
        return xs + zs + bs;
    }

    internal static double Add(double a, double b)
    {
        return a + b;
    }

    internal static double Subtract(double a, double b)
    {
        return a - b;
    }

    internal static double Multiply(double a, double b)
    {
        return a * b;
    }

    internal static double Divide(double a, double b)
    {
        return a / b;
    }

    internal static double Negate(double a)
    {
        return -a;
    }

    /// <summary>
    /// Forwards to FindVariable with 1 as its third argument and returns what that call returns.
    /// </summary>
    internal static unsafe TParserZmiena* AddVariable(TParser* parser, sbyte* p)
    {
        return FindVariable(parser, p, 1);
    }

    /// <summary>
    /// Frees every tree whose root pointer is stored in the PointerVector at parser offset 472. The
    /// size is read again on each iteration, but DeleteExpressionTree does not change the vector.
    /// </summary>
    internal static unsafe void ReleaseExpressionTrees(TParser* parser)
    {
        for (int i = 0; i < (int)GetSize((PointerVector*)((nint)parser + 472)); i++)
        {
            DeleteExpressionTree(parser, (TParser1Wyrazenie*)*(int*)GetAt((PointerVector*)((nint)parser + 472), (uint)i));
        }

        // Emptying the vector after the deletes means it holds no pointers to nodes that were just
        // freed.
        Resize((PointerVector*)((nint)parser + 472), 0u);
    }

    /// <summary>
    /// The int at offset 0 is the node kind, and offsets 16 and 20 hold child pointers. Kind 1 is
    /// valid alone, kind 2 needs the first child, and kind 3 needs both. Any other kind is invalid.
    /// </summary>
    internal static unsafe bool IsValidExpression(TParser* parser, TParser1Wyrazenie* wyr)
    {
        bool result = *(int*)wyr == 1;
        result = result || (*(int*)wyr == 2 && *(int*)((nint)wyr + 16) != 0);
        return result || (*(int*)wyr == 3 && *(int*)((nint)wyr + 16) != 0 && *(int*)((nint)wyr + 20) != 0);
    }

    /// <summary>
    /// Post-order recursion frees both subtrees before the node itself. A null child pointer ends
    /// that branch.
    /// </summary>
    internal static unsafe void DeleteExpressionTree(TParser* parser, TParser1Wyrazenie* wyr)
    {
        if (*(int*)((nint)wyr + 16) != 0)
        {
            DeleteExpressionTree(parser, (TParser1Wyrazenie*)*(int*)((nint)wyr + 16));
        }

        if (*(int*)((nint)wyr + 20) != 0)
        {
            DeleteExpressionTree(parser, (TParser1Wyrazenie*)*(int*)((nint)wyr + 20));
        }

        // The node is freed last because its child pointers must still be read before it goes
        // away.
        delete(wyr);
    }

    /// <summary>
    /// Evaluates term (('+' | '-') term)* from left to right, so 8 - 3 - 2 gives 3. BeginChain and
    /// EndChain bracket the operators that RecordOperator logs for the parser.
    /// </summary>
    internal static unsafe double ParseExpression(TParser* parser)
    {
        BeginChain(parser);
        double value = ParseTerm(parser);
        while (true)
        {
            // The int at parser offset 568 holds the current token as a character code, where 43
            // is '+' and 45 is '-'. Any other token ends the loop.
            switch (*(int*)((nint)parser + 568))
            {
                case 43:
                    ReadToken(parser);
                    // The operator is consumed and recorded before its right-hand term is parsed,
                    // so it is logged ahead of anything that term records.
                    RecordOperator(parser, &Add);
                    value += ParseTerm(parser);
                    continue;
                case 45:
                    ReadToken(parser);
                    RecordOperator(parser, &Subtract);
                    value -= ParseTerm(parser);
                    continue;
            }

            break;
        }

        // Paired with BeginChain at entry; it runs however many operators were read, including
        // none.
        EndChain(parser);
        return value;
    }

    internal static double ConstantZero(double x)
    {
        return 0.0;
    }

    /// <summary>
    /// For example, f(2) = 4 - 3 = 1 and f(1) = -0.5.
    /// </summary>
    internal static double QuadraticFunction(double x)
    {
        return x * x - 1.5 * x;
    }

    /// <summary>
    /// Evaluates cos(x^5 - x), which is 1 at x = 0 and at x = 1.
    /// </summary>
    internal static double CosineFunction(double x)
    {
        return cos(x * x * x * x * x - x);
    }

    /// <summary>
    /// Until this runs, FunctionPointer is null and cannot be called.
    /// </summary>
    internal static unsafe void RegisterQuadraticFunction()
    {
        FunctionPointer = &QuadraticFunction;
    }

    /// <summary>
    /// After this call, IntegrandSolverPointer(FunctionPointer, a, b, n) runs the trapezoid rule
    /// below.
    /// </summary>
    internal static unsafe void RegisterIntegrator()
    {
        IntegrandSolverPointer = &IntegrateTrapezoid;
    }

    /// <summary>
    /// Static function pointer to the current integrand. It is set only by
    /// RegisterQuadraticFunction.
    /// </summary>
    internal static unsafe delegate*<double, double> FunctionPointer;

    /// <summary>
    /// Takes the integrand, the lower and upper bounds and the number of steps, and returns the
    /// integral estimate.
    /// </summary>
    internal static unsafe delegate*<delegate*<double, double>, double, double, int, double> IntegrandSolverPointer;

    /// <summary>
    /// The integral of f over [a, b] by the composite trapezoid rule with n steps.
    /// </summary>
    internal static unsafe double IntegrateTrapezoid(delegate*<double, double> f, double a, double b, int n)
    {
        // Step width. An n of zero gives an infinite or NaN h, and a negative n leaves the loop
        // unrun.
        double h = (b - a) / n;
        // The endpoints have weight one half and each interior point has weight one. For the
        // quadratic on [0, 2] with n = 2, this starts at (0 + 1) / 2 = 0.5.
        double sum = (f(a) + f(b)) / 2.0;
        for (int i = 1; i < n; i++)
        {
            sum += f(a + i * h);
        }

        // Continuing the example, f(1) = -0.5 brings the sum to 0, and 0 times h = 1 returns 0.
        return sum * h;
    }

    /// <summary>
    /// Windows Forms requires a single-threaded apartment on the UI thread. Application.Run blocks
    /// until Form1 closes, and then Main returns 0.
    /// </summary>
    [STAThread]
    internal static int Main(string[] args)
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(defaultValue: false);
        Application.Run(new Form1());
        return 0;
    }

    /// <summary>
    /// The int at offset 20 holds the character count, so a count of zero means the buffer is
    /// empty.
    /// </summary>
    internal static unsafe bool IsEmpty(StringBuffer* buffer)
    {
        return 0 == *(int*)((nint)buffer + 20);
    }

    /// <summary>
    /// Compares the whole buffer with a string whose length comes from StringLength.
    /// </summary>
    internal static unsafe int CompareBuffer(StringBuffer* buffer, sbyte* _Ptr)
    {
        // Passes offset 0 and the buffer's own length as the limit, so the whole content is
        // compared with all StringLength(_Ptr) bytes.
        return CompareBuffer(buffer, 0u, (uint)(*(int*)((nint)buffer + 20)), _Ptr, StringLength(_Ptr));
    }

    /// <summary>
    /// Builds an iterator at the first element, offset 12, and ties it to this vector as its
    /// container.
    /// </summary>
    internal static unsafe Point2DIterator* GetBegin(Point2DVector* vector, Point2DIterator* buf)
    {
        InitializeIterator(buf, (SizedBlock16*)(*(int*)((nint)vector + 12)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// The element count is the byte distance from first (offset 12) to last (offset 16) divided by
    /// the 16-byte point size. Other overloads divide by 8, 24, 16, 16 and 4.
    /// </summary>
    internal static unsafe uint GetSize(Point2DVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) >> 4);
    }

    internal static unsafe SizedBlock16* GetAt(Point2DVector* vector, uint _Pos)
    {
        // An index equal to or past the count goes to _invalid_parameter_noinfo. The returned
        // address is first + _Pos × element size.
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        SizedBlock16* result = (SizedBlock16*)(*(int*)((nint)vector + 12) + ((int)_Pos << 4));
        return result;
    }

    /// <summary>
    /// New elements added by growing are set to 0.0.
    /// </summary>
    internal static unsafe void Resize(DoubleVector* vector, uint _Newsize)
    {
        Resize(vector, _Newsize, 0.0);
    }

    internal static unsafe uint GetSize(DoubleVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) >> 3);
    }

    internal static unsafe double* GetAt(DoubleVector* vector, uint _Pos)
    {
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        double* result = (double*)(*(int*)((nint)vector + 12) + ((int)_Pos << 3));
        return result;
    }

    /// <summary>
    /// Each variable entry occupies 24 bytes, so the count uses division rather than a shift.
    /// </summary>
    internal static unsafe uint GetSize(ParserVariableVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) / 24);
    }

    internal static unsafe TParserZmiena* GetAt(ParserVariableVector* vector, uint _Pos)
    {
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        TParserZmiena* result = (TParserZmiena*)(*(int*)((nint)vector + 12) + 24 * (int)_Pos);
        return result;
    }

    internal static unsafe uint GetSize(OneArgFunctionVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) >> 4);
    }

    internal static unsafe TParserFunkcja1P* GetAt(OneArgFunctionVector* vector, uint _Pos)
    {
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        TParserFunkcja1P* result = (TParserFunkcja1P*)(*(int*)((nint)vector + 12) + ((int)_Pos << 4));
        return result;
    }

    internal static unsafe uint GetSize(TwoArgFunctionVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) >> 4);
    }

    internal static unsafe TParserFunkcja2P* GetAt(TwoArgFunctionVector* vector, uint _Pos)
    {
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        TParserFunkcja2P* result = (TParserFunkcja2P*)(*(int*)((nint)vector + 12) + ((int)_Pos << 4));
        return result;
    }

    /// <summary>
    /// New slots added by growing are filled with 0, a null tree pointer.
    /// </summary>
    internal static unsafe void Resize(PointerVector* vector, uint _Newsize)
    {
        Resize(vector, _Newsize, 0);
    }

    internal static unsafe uint GetSize(PointerVector* vector)
    {
        return (uint)((*(int*)((nint)vector + 16) - *(int*)((nint)vector + 12)) >> 2);
    }

    internal static unsafe TParser1Wyrazenie** GetAt(PointerVector* vector, uint _Pos)
    {
        if (_Pos >= GetSize(vector))
        {
            _invalid_parameter_noinfo();
        }

        TParser1Wyrazenie** result = (TParser1Wyrazenie**)(*(int*)((nint)vector + 12) + ((int)_Pos << 2));
        return result;
    }

    /// <summary>
    /// Each Release overload reinterprets its holder as the buffer type and hands it to
    /// DestroyBuffer, so the buffer must sit at the start of the holder.
    /// </summary>
    internal static unsafe void ReleaseNodeBuffer(NodeBufferHolder* holder)
    {
        DestroyBuffer((NodeBuffer*)holder);
    }

    internal static unsafe void ReleaseLinkBuffer(LinkBufferHolder* holder)
    {
        DestroyBuffer((LinkBuffer*)holder);
    }

    internal static unsafe void ReleaseHandleBuffer(HandleBufferHolder* holder)
    {
        DestroyBuffer((HandleBuffer*)holder);
    }

    internal static unsafe void ReleaseSlotBuffer(SlotBufferHolder* holder)
    {
        DestroyBuffer((SlotBuffer*)holder);
    }

    internal static unsafe void ReleaseEntryBuffer(EntryBufferHolder* holder)
    {
        DestroyBuffer((EntryBuffer*)holder);
    }

    internal static unsafe void ReleaseIndexBuffer(IndexBufferHolder* holder)
    {
        DestroyBuffer((IndexBuffer*)holder);
    }

    /// <summary>
    /// Compares up to _N0 characters of the buffer, starting at _Off, with _Count bytes at _Ptr.
    /// The int at offset 20 is the buffer length, and an _Off past that length goes to ThrowInvalidPosition().
    /// </summary>
    internal static unsafe int CompareBuffer(StringBuffer* buffer, uint _Off, uint _N0, sbyte* _Ptr, uint _Count)
    {
        // _Off may equal the length, which yields an empty comparison range. Only an _Off past the
        // length is rejected.
        if ((uint)(*(int*)((nint)buffer + 20)) < _Off)
        {
            ThrowInvalidPosition();
        }

        // Example: the buffer "abcdef" (length 6), _Off 2 and _N0 3 give a range of 3, which is
        // "cde".
        uint length = (uint)(*(int*)((nint)buffer + 20)) - _Off;
        if (_N0 < length)
        {
            length = _N0;
        }

        // Only the shorter of the two ranges is compared byte by byte.
        int comparison = CompareBytes((sbyte*)((nint)GetCharacters(buffer) + (int)_Off), _Ptr, (length < _Count) ? length : _Count);
        // When the shared prefix matches, the shorter side sorts first. Range "ab" against count 3
        // gives -1, "abc" against count 2 gives 1, and equal lengths give 0.
        return (comparison == 0) ? ((length < _Count) ? (-1) : ((length != _Count) ? 1 : 0)) : comparison;
    }

    /// <summary>
    /// An unallocated vector (first pointer null) reports 0. Otherwise capacity is the distance
    /// from first to end of storage at offset 20, in 16-byte units.
    /// </summary>
    internal static unsafe uint GetCapacity(Point2DVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
    }

    /// <summary>
    /// The end iterator points one past the last element (offset 16), not at the end of storage.
    /// </summary>
    internal static unsafe Point2DIterator* GetEnd(Point2DVector* vector, Point2DIterator* buf)
    {
        InitializeIterator(buf, (SizedBlock16*)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Starts with all three pointers null so that the list is valid even when nothing is
    /// allocated. It returns true only when a nonzero capacity was requested. A request above
    /// MaxSize goes to ThrowVectorTooLong and allocates nothing.
    /// </summary>
    internal static unsafe bool InitializeBuffer(Point2DVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            // On success, end of storage is first + 16 × capacity, so a capacity of 3 gives 48
            // bytes. Last starts equal to first because no element exists yet.
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayA*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 16 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Ends the lifetimes of [_First, _Last) through the allocator relay at offset 8 without
    /// freeing the memory.
    /// </summary>
    internal static unsafe void DestroyRange(Point2DVector* vector, SizedBlock16* _First, SizedBlock16* _Last)
    {
        Destroy(_First, _Last, (PointerRelayA*)((nint)vector + 8));
    }

    /// <summary>
    /// Elements are destroyed before their storage is freed. All three pointers are then zeroed, so
    /// a second call does nothing and GetCapacity reports 0.
    /// </summary>
    internal static unsafe void ClearBuffer(Point2DVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (SizedBlock16*)(*(int*)((nint)vector + 12)), (SizedBlock16*)(*(int*)((nint)vector + 16)));
            // The count passed to Deallocate is the full capacity, not the element count.
            Deallocate((PointerRelayA*)((nint)vector + 8), (SizedBlock16*)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Returns the address just past the filled run. Four ints per element make 16 bytes, so 3
    /// points advance 48 bytes.
    /// </summary>
    internal static unsafe SizedBlock16* FillRange(Point2DVector* vector, SizedBlock16* _Ptr, uint _Count, SizedBlock16* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayA*)((nint)vector + 8));
        return (SizedBlock16*)((int*)_Ptr + 4 * (int)_Count);
    }

    /// <summary>
    /// Returns the relay itself; the second overload ignores other and also returns relay.
    /// </summary>
    internal static unsafe PointerRelayA* GetAllocator(PointerRelayA* relay)
    {
        return relay;
    }

    internal static unsafe PointerRelayA* GetAllocator(PointerRelayA* relay, PointerRelayA* other)
    {
        return relay;
    }

    internal static unsafe uint GetCapacity(DoubleVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 3));
    }

    internal static unsafe DoubleVectorIterator* GetEnd(DoubleVector* vector, DoubleVectorIterator* buf)
    {
        InitializeIterator(buf, (double*)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Same scheme as the point version, with 8-byte elements. A capacity of 4 reserves 32 bytes,
    /// and the method returns true only for a nonzero request.
    /// </summary>
    internal static unsafe bool InitializeBuffer(DoubleVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayB*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 8 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Destroys the live doubles, frees the full capacity and zeroes all three pointers.
    /// </summary>
    internal static unsafe void ClearBuffer(DoubleVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (double*)(*(int*)((nint)vector + 12)), (double*)(*(int*)((nint)vector + 16)));
            Deallocate((PointerRelayB*)((nint)vector + 8), (double*)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 3));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Two ints per element make 8 bytes, so 5 doubles advance 40 bytes.
    /// </summary>
    internal static unsafe double* FillRange(DoubleVector* vector, double* _Ptr, uint _Count, double* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayB*)((nint)vector + 8));
        return (double*)((int*)_Ptr + 2 * (int)_Count);
    }

    internal static unsafe PointerRelayB* GetAllocator(PointerRelayB* relay)
    {
        return relay;
    }

    internal static unsafe PointerRelayB* GetAllocator(PointerRelayB* relay, PointerRelayB* other)
    {
        return relay;
    }

    /// <summary>
    /// Forwards to the shared base iterator setup through a cast, so Point2DIterator must begin
    /// with a VectorIteratorBase.
    /// </summary>
    internal static unsafe Point2DIterator* InitializeIterator(Point2DIterator* buf, SizedBlock16* _Ptr, std._Container_base_aux* _Pvector)
    {
        InitializeIterator((VectorIteratorBase*)buf, _Ptr, _Pvector);
        return buf;
    }

    /// <summary>
    /// _Off counts elements, not bytes, and the same iterator is returned after it moves.
    /// </summary>
    internal static unsafe Point2DIterator* AdvanceIterator(Point2DIterator* iterator, int _Off)
    {
        AdvanceIterator((VectorIteratorBase*)iterator, _Off);
        return iterator;
    }

    /// <summary>
    /// Capacity is measured in 24-byte variable entries and is 0 when first is null.
    /// </summary>
    internal static unsafe uint GetCapacity(ParserVariableVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) / 24));
    }

    internal static unsafe ParserVariableIterator* GetEnd(ParserVariableVector* vector, ParserVariableIterator* buf)
    {
        InitializeIterator(buf, (TParserZmiena*)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Same scheme with 24-byte entries: a capacity of 2 sets end of storage 48 bytes past first.
    /// </summary>
    internal static unsafe bool InitializeBuffer(ParserVariableVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayC*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 24 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    internal static unsafe void ClearBuffer(ParserVariableVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (TParserZmiena*)(*(int*)((nint)vector + 12)), (TParserZmiena*)(*(int*)((nint)vector + 16)));
            Deallocate((PointerRelayC*)((nint)vector + 8), (TParserZmiena*)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) / 24));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Six ints per entry make 24 bytes, which matches the entry size used by GetSize.
    /// </summary>
    internal static unsafe TParserZmiena* FillRange(ParserVariableVector* vector, TParserZmiena* _Ptr, uint _Count, TParserZmiena* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayC*)((nint)vector + 8));
        return (TParserZmiena*)((int*)_Ptr + 6 * (int)_Count);
    }

    internal static unsafe PointerRelayC* GetAllocator(PointerRelayC* relay)
    {
        return relay;
    }

    internal static unsafe PointerRelayC* GetAllocator(PointerRelayC* relay, PointerRelayC* other)
    {
        return relay;
    }

    internal static unsafe uint GetCapacity(OneArgFunctionVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
    }

    internal static unsafe OneArgFunctionIterator* GetEnd(OneArgFunctionVector* vector, OneArgFunctionIterator* buf)
    {
        InitializeIterator(buf, (TParserFunkcja1P*)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Same scheme with 16-byte one-argument function entries. It returns true only for a nonzero
    /// capacity.
    /// </summary>
    internal static unsafe bool InitializeBuffer(OneArgFunctionVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayD*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 16 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    internal static unsafe void ClearBuffer(OneArgFunctionVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (TParserFunkcja1P*)(*(int*)((nint)vector + 12)), (TParserFunkcja1P*)(*(int*)((nint)vector + 16)));
            Deallocate((PointerRelayD*)((nint)vector + 8), (TParserFunkcja1P*)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Four ints per entry make 16 bytes.
    /// </summary>
    internal static unsafe TParserFunkcja1P* FillRange(OneArgFunctionVector* vector, TParserFunkcja1P* _Ptr, uint _Count, TParserFunkcja1P* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayD*)((nint)vector + 8));
        return (TParserFunkcja1P*)((int*)_Ptr + 4 * (int)_Count);
    }

    internal static unsafe PointerRelayD* GetAllocator(PointerRelayD* relay)
    {
        return relay;
    }

    internal static unsafe PointerRelayD* GetAllocator(PointerRelayD* relay, PointerRelayD* other)
    {
        return relay;
    }

    internal static unsafe uint GetCapacity(TwoArgFunctionVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
    }

    internal static unsafe TwoArgFunctionIterator* GetEnd(TwoArgFunctionVector* vector, TwoArgFunctionIterator* buf)
    {
        InitializeIterator(buf, (TParserFunkcja2P*)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Same scheme with 16-byte two-argument function entries.
    /// </summary>
    internal static unsafe bool InitializeBuffer(TwoArgFunctionVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayE*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 16 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    internal static unsafe void ClearBuffer(TwoArgFunctionVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (TParserFunkcja2P*)(*(int*)((nint)vector + 12)), (TParserFunkcja2P*)(*(int*)((nint)vector + 16)));
            Deallocate((PointerRelayE*)((nint)vector + 8), (TParserFunkcja2P*)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 4));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// Four ints per entry make 16 bytes.
    /// </summary>
    internal static unsafe TParserFunkcja2P* FillRange(TwoArgFunctionVector* vector, TParserFunkcja2P* _Ptr, uint _Count, TParserFunkcja2P* _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayE*)((nint)vector + 8));
        return (TParserFunkcja2P*)((int*)_Ptr + 4 * (int)_Count);
    }

    internal static unsafe PointerRelayE* GetAllocator(PointerRelayE* relay)
    {
        return relay;
    }

    internal static unsafe PointerRelayE* GetAllocator(PointerRelayE* relay, PointerRelayE* other)
    {
        return relay;
    }

    /// <summary>
    /// Counts 4-byte tree pointers; the result is 0 when the vector is unallocated.
    /// </summary>
    internal static unsafe uint GetCapacity(PointerVector* vector)
    {
        return (uint)((0 == *(int*)((nint)vector + 12)) ? 0 : ((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 2));
    }

    internal static unsafe PointerIterator* GetEnd(PointerVector* vector, PointerIterator* buf)
    {
        InitializeIterator(buf, (TParser1Wyrazenie**)(*(int*)((nint)vector + 16)), (std._Container_base_aux*)vector);
        return buf;
    }

    /// <summary>
    /// Same scheme with 4-byte pointer slots: a capacity of 8 reserves 32 bytes.
    /// </summary>
    internal static unsafe bool InitializeBuffer(PointerVector* vector, uint _Capacity)
    {
        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
        if (_Capacity != 0)
        {
            if (MaxSize(vector) < _Capacity)
            {
                ThrowVectorTooLong();
            }
            else
            {
                *(int*)((nint)vector + 12) = (int)Allocate((PointerRelayF*)((nint)vector + 8), _Capacity);
                *(int*)((nint)vector + 16) = *(int*)((nint)vector + 12);
                *(int*)((nint)vector + 20) = *(int*)((nint)vector + 12) + 4 * (int)_Capacity;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same teardown for the pointer slots. ReleaseExpressionTrees frees the trees themselves.
    /// </summary>
    internal static unsafe void ClearBuffer(PointerVector* vector)
    {
        if (0 != *(int*)((nint)vector + 12))
        {
            DestroyRange(vector, (TParser1Wyrazenie**)(*(int*)((nint)vector + 12)), (TParser1Wyrazenie**)(*(int*)((nint)vector + 16)));
            Deallocate((PointerRelayF*)((nint)vector + 8), (TParser1Wyrazenie**)(*(int*)((nint)vector + 12)), (uint)((*(int*)((nint)vector + 20) - *(int*)((nint)vector + 12)) >> 2));
        }

        *(int*)((nint)vector + 12) = 0;
        *(int*)((nint)vector + 16) = 0;
        *(int*)((nint)vector + 20) = 0;
    }

    /// <summary>
    /// One int per slot makes 4 bytes, which matches the pointer size assumed by GetSize.
    /// </summary>
    internal static unsafe TParser1Wyrazenie** FillRange(PointerVector* vector, TParser1Wyrazenie** _Ptr, uint _Count, TParser1Wyrazenie** _Val)
    {
        UninitializedFill(_Ptr, _Count, _Val, (PointerRelayF*)((nint)vector + 8));
        return (TParser1Wyrazenie**)((int*)_Ptr + (int)_Count);
    }

    internal static unsafe PointerRelayF* GetAllocator(PointerRelayF* relay)
    {
        return relay;
    }
}
