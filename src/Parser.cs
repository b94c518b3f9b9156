/*
 * Turns a typed f(x) into a tree of nodes and evaluates it. Parse tokenizes with ReadToken and
 * descends through the expression, term and factor rules, computing the value while it builds the
 * tree on the pointer list at offset 472. A term is built as a chain: BeginChain pushes a marker,
 * RecordOperator and CompletePending attach operands to binary nodes, and EndChain swaps the
 * marker for the finished tree. Names resolve against the function tables that CreateParser fills
 * and against the variable vector. ParsedFunction re-evaluates the stored tree for each x by
 * writing x into its variable entry, so Parse must run before it.
 */
using System;
using System.Globalization;
using System.Text;

// TParser: the expression text at 0, the name token at 28, the next character's position at 56, the number token
// at 64, the variables at 400, the 1P and 2P functions at 424 and 448, the trees at 472 and the token at 568.
internal partial class Module1
{
    /// <summary>
    /// Shared by Form1 and by ParsedFunction, which takes no parser argument. Form1's constructor
    /// sets it once.
    /// </summary>
    internal static unsafe TParser* Parser;

    internal static unsafe TParser* CreateParser()
    {
        // All 572 bytes are zeroed in 143 steps of 4, so the position, the token and both string
        // buffers start at 0. A capacity of 0 marks a string buffer's characters as inline.
        TParser* parser = (TParser*)@new((uint)sizeof(TParser));
        for (int i = 0; i < sizeof(TParser); i += 4)
        {
            *(int*)((nint)parser + i) = 0;
        }

        // The four vectors are 24 bytes each and fill offsets 400 to 495 back to back.
        ConstructVector((std._Container_base_aux*)((nint)parser + 400));
        InitializeBuffer((ParserVariableVector*)((nint)parser + 400), 0);
        ConstructVector((std._Container_base_aux*)((nint)parser + 424));
        InitializeBuffer((OneArgFunctionVector*)((nint)parser + 424), 0);
        ConstructVector((std._Container_base_aux*)((nint)parser + 448));
        InitializeBuffer((TwoArgFunctionVector*)((nint)parser + 448), 0);
        ConstructVector((std._Container_base_aux*)((nint)parser + 472));
        InitializeBuffer((PointerVector*)((nint)parser + 472), 0);
        // Each entry is 16 bytes: the name's bytes from offset 0 and the function pointer at 8,
        // which ParseName calls through. Only pow goes into the two-argument table.
        AddFunction((void*)((nint)parser + 424), "sin", (delegate*<double, double>)&Math.Sin);
        AddFunction((void*)((nint)parser + 424), "cos", (delegate*<double, double>)&Math.Cos);
        AddFunction((void*)((nint)parser + 424), "tan", (delegate*<double, double>)&Math.Tan);
        AddFunction((void*)((nint)parser + 424), "exp", (delegate*<double, double>)&Math.Exp);
        AddFunction((void*)((nint)parser + 424), "ln", (delegate*<double, double>)&Math.Log);
        AddFunction((void*)((nint)parser + 424), "sqrt", (delegate*<double, double>)&Math.Sqrt);
        AddFunction((void*)((nint)parser + 424), "abs", (delegate*<double, double>)&Math.Abs);
        AddFunction((void*)((nint)parser + 448), "pow", (delegate*<double, double, double>)&Math.Pow);
        return parser;
    }

    /// <summary>
    /// Builds one 16-byte entry on the stack and appends a copy. Each char is narrowed to a byte,
    /// and the name must end before offset 8, where the pointer goes.
    /// </summary>
    internal static unsafe void AddFunction(void* table, string name, void* function)
    {
        sbyte* entry = stackalloc sbyte[16];
        for (int i = 0; i < name.Length; i++)
        {
            entry[i] = (sbyte)name[i];
        }

        *(void**)((nint)entry + 8) = function;
        PushBack(table, 16, entry);
    }

    /// <summary>
    /// The comparison covers StringLength(p) + 1 bytes, terminator included, so x does not match a
    /// stored xy. With add set to 0, a miss returns null; otherwise at most 15 bytes of p go into a
    /// new 24-byte entry. The returned address points into the vector's storage and holds only
    /// until the vector next grows, because ResizeVector moves the elements.
    /// </summary>
    internal static unsafe TParserZmiena* FindVariable(TParser* parser, sbyte* p, int add)
    {
        ParserVariableVector* variables = (ParserVariableVector*)((nint)parser + 400);
        for (uint i = 0; i < GetSize(variables); i++)
        {
            if (CompareBytes((sbyte*)GetAt(variables, i), p, StringLength(p) + 1) == 0)
            {
                return GetAt(variables, i);
            }
        }

        if (add == 0)
        {
            return null;
        }

        sbyte* variable = stackalloc sbyte[24];
        for (int i = 0; i < 15 && p[i] != 0; i++)
        {
            variable[i] = p[i];
        }

        PushBack(variables, 24, variable);
        return GetAt(variables, GetSize(variables) - 1);
    }

    /// <summary>
    /// Parses the text and leaves its one tree at offset 472. Returns the value at the variables' present values.
    /// </summary>
    internal static unsafe double Parse(TParser* parser, string text)
    {
        // Encoding.ASCII turns any non-ASCII character into '?', which ReadToken then rejects as
        // an unexpected character.
        byte[] characters = Encoding.ASCII.GetBytes(text);
        fixed (byte* first = characters)
        {
            // AssignBuffer puts a 0 after the text, and ReadToken stops on it as the end token.
            AssignBuffer((StringBuffer*)parser, (sbyte*)first, (uint)characters.Length);
        }

        if (IsEmpty((StringBuffer*)parser))
        {
            throw new FormatException("f(x) is empty");
        }

        ReleaseExpressionTrees(parser);
        *(int*)((nint)parser + 56) = 0;
        // ParseExpression expects the current token to be in 568 already, so the first token is
        // read here after the position is reset.
        ReadToken(parser);
        double value = ParseExpression(parser);
        // Anything left after a complete expression is an error, such as the ')' in x). The
        // reported position is where reading stopped, just past that token.
        if (*(int*)((nint)parser + 568) != 0)
        {
            throw new FormatException("unexpected text at " + *(int*)((nint)parser + 56));
        }

        return value;
    }

    /// <summary>
    /// Reads the next token into offset 568: a number (256) into 64, a name (257) into the buffer at 28, an
    /// operator or bracket as its character, or 0 at the end of the text.
    /// </summary>
    internal static unsafe void ReadToken(TParser* parser)
    {
        sbyte* text = GetCharacters((StringBuffer*)parser);
        int position = *(int*)((nint)parser + 56);
        // Spaces are the only whitespace skipped; a tab reaches the operator check and is
        // rejected.
        while (text[position] == ' ')
        {
            position++;
        }

        int start = position;
        int token = text[position];
        // A number is a run of digits with at most one '.', so 2.5.1 reads 2.5 and then fails on
        // the second '.'. A leading '.', as in .5, is not a digit and is rejected.
        if (char.IsDigit((char)token))
        {
            bool point = false;
            while (char.IsDigit((char)text[position]) || (!point && text[position] == '.'))
            {
                point |= text[position++] == '.';
            }

            *(double*)((nint)parser + 64) = double.Parse(new string(text, start, position - start), CultureInfo.InvariantCulture);
            token = 256;
        }
        else if (char.IsLetter((char)token))
        {
            while (char.IsLetterOrDigit((char)text[position]))
            {
                position++;
            }

            // 15 is the longest name that fits the name buffer's inline characters and a variable
            // entry's name field.
            if (position - start > 15)
            {
                throw new FormatException("name too long: " + new string(text, start, position - start));
            }

            AssignBuffer((StringBuffer*)((nint)parser + 28), text + start, (uint)(position - start));
            token = 257;
        }
        else if (token != 0)
        {
            if ("+-*/(),".IndexOf((char)token) < 0)
            {
                throw new FormatException("unexpected character '" + (char)token + "'");
            }

            position++;
        }

        *(int*)((nint)parser + 56) = position;
        *(int*)((nint)parser + 568) = token;
    }

    internal static unsafe double ParseTerm(TParser* parser)
    {
        // Multiplication and division group left to right: 8/4/2 gives (8/4)/2 = 1, and each
        // RecordOperator makes the tree so far the left child of the new node.
        BeginChain(parser);
        double value = ParseFactor(parser);
        while (true)
        {
            switch (*(int*)((nint)parser + 568))
            {
                // 42 is '*' and 47 is '/'. The operator is read past before it is recorded, so
                // ParseFactor sees the next operand.
                case 42:
                    ReadToken(parser);
                    RecordOperator(parser, &Multiply);
                    value *= ParseFactor(parser);
                    continue;
                case 47:
                    ReadToken(parser);
                    RecordOperator(parser, &Divide);
                    value /= ParseFactor(parser);
                    continue;
            }

            break;
        }

        // For 2*3 the list goes marker, 2; then marker, (2 * ?); then marker, (2 * ?), 3. EndChain
        // fills in the 3 and replaces the marker with (2 * 3).
        EndChain(parser);
        return value;
    }

    internal static unsafe double ParseFactor(TParser* parser)
    {
        double value;
        switch (*(int*)((nint)parser + 568))
        {
            case 256:
                // A constant leaf is kind 1 with variable index 0 and the number at offset 8.
                value = *(double*)((nint)parser + 64);
                *(double*)((nint)PushNode(parser, 1, 0) + 8) = value;
                ReadToken(parser);
                return value;
            // 40 is '(' and 41 is ')'.
            case 40:
                ReadToken(parser);
                value = ParseExpression(parser);
                ExpectToken(parser, 41);
                return value;
            // 45 is unary minus and applies to one factor only: -2*3 is (-2)*3, and --x is
            // accepted. The new node takes the factor's tree as its only child.
            case 45:
                ReadToken(parser);
                value = ParseFactor(parser);
                *(delegate*<double, double>*)((nint)PushNode(parser, 2, 1) + 8) = &Negate;
                return Negate(value);
            case 257:
                return ParseName(parser);
        }

        throw new FormatException("a number, a name, '(' or '-' expected at " + *(int*)((nint)parser + 56));
    }

    /// <summary>
    /// A name followed by '(' is a function of the 1P or the 2P table, else a variable.
    /// </summary>
    internal static unsafe double ParseName(TParser* parser)
    {
        // Every lookup happens before ReadToken, because the next token may be another name that
        // overwrites the buffer at 28.
        string name = new string(GetCharacters((StringBuffer*)((nint)parser + 28)));
        int oneArg = FindFunction(parser, 424);
        int twoArg = FindFunction(parser, 448);
        TParserZmiena* variable = FindVariable(parser, GetCharacters((StringBuffer*)((nint)parser + 28)), 0);
        ReadToken(parser);
        // A name that is not followed by '(', or that is in neither table, must be a variable, so
        // sin without brackets is accepted only as a variable name.
        if (*(int*)((nint)parser + 568) != 40 || (oneArg == 0 && twoArg == 0))
        {
            if (variable == null)
            {
                throw new FormatException("unknown name: " + name);
            }

            *(int*)((nint)PushNode(parser, 1, 0) + 4) = ((int)variable - *(int*)((nint)parser + 412)) / 24 + 1;
            return *(double*)((nint)variable + 16);
        }

        ReadToken(parser);
        double value = ParseExpression(parser);
        // A name found in both tables would be taken as the one-argument function; CreateParser
        // puts no name in both.
        if (oneArg != 0)
        {
            ExpectToken(parser, 41);
            delegate*<double, double> function = *(delegate*<double, double>*)(oneArg + 8);
            *(delegate*<double, double>*)((nint)PushNode(parser, 2, 1) + 8) = function;
            return function(value);
        }

        // For pow(2, 3), the parser reads 2, then ',', then 3 and ')'. PushNode pops 3 as the
        // right child and 2 as the left, and the call returns 8.
        ExpectToken(parser, 44);
        double second = ParseExpression(parser);
        ExpectToken(parser, 41);
        delegate*<double, double, double> function2 = *(delegate*<double, double, double>*)(twoArg + 8);
        *(delegate*<double, double, double>*)((nint)PushNode(parser, 3, 2) + 8) = function2;
        return function2(value, second);
    }

    /// <summary>
    /// The address of the entry named like the name token in the function table at offset, or 0.
    /// </summary>
    internal static unsafe int FindFunction(TParser* parser, int offset)
    {
        // Walks 16-byte entries from the first-element address at offset + 12 to the end address
        // at offset + 16. A 0 from CompareBuffer counts as a match.
        for (int entry = *(int*)((nint)parser + offset + 12); entry != *(int*)((nint)parser + offset + 16); entry += 16)
        {
            if (CompareBuffer((StringBuffer*)((nint)parser + 28), (sbyte*)entry) == 0)
            {
                return entry;
            }
        }

        return 0;
    }

    internal static unsafe void ExpectToken(TParser* parser, int token)
    {
        if (*(int*)((nint)parser + 568) != token)
        {
            // The message names the expected character, for example ')' expected at 5.
            throw new FormatException("'" + (char)token + "' expected at " + *(int*)((nint)parser + 56));
        }

        ReadToken(parser);
    }

    /// <summary>
    /// Pushes a new node of that kind onto the list at 472. Its children, when it takes one or two, are popped from
    /// the list: the top is the last child.
    /// </summary>
    internal static unsafe TParser1Wyrazenie* PushNode(TParser* parser, int kind, int children)
    {
        // Node layout: kind at 0 (0 marker, 1 leaf, 2 unary, 3 binary), variable index at 4,
        // constant or function pointer at 8, left child at 16 and right child at 20. The right
        // child is popped before the left because it is on top.
        TParser1Wyrazenie* wyr = (TParser1Wyrazenie*)@new((uint)sizeof(TParser1Wyrazenie));
        *(int*)wyr = kind;
        *(int*)((nint)wyr + 4) = 0;
        *(long*)((nint)wyr + 8) = 0;
        *(int*)((nint)wyr + 20) = children == 2 ? (int)PopNode(parser) : 0;
        *(int*)((nint)wyr + 16) = children != 0 ? (int)PopNode(parser) : 0;
        PointerVector* list = (PointerVector*)((nint)parser + 472);
        Resize(list, GetSize(list) + 1);
        *(int*)GetAt(list, GetSize(list) - 1) = (int)wyr;
        return wyr;
    }

    internal static unsafe TParser1Wyrazenie* PopNode(TParser* parser)
    {
        PointerVector* list = (PointerVector*)((nint)parser + 472);
        // The list must not be empty. Shrinking by one only moves the end address and keeps the
        // storage.
        uint top = GetSize(list) - 1;
        TParser1Wyrazenie* wyr = (TParser1Wyrazenie*)*(int*)GetAt(list, top);
        Resize(list, top);
        return wyr;
    }

    /// <summary>
    /// Opens a chain of operands with a kind-0 marker, which EndChain replaces with the chain's tree.
    /// </summary>
    internal static unsafe void BeginChain(TParser* parser)
    {
        // The marker also keeps CompletePending from reaching a pending node of an outer chain.
        PushNode(parser, 0, 0);
    }

    /// <summary>
    /// Records a binary operator: the tree so far becomes the left child of a node whose right child the next
    /// operand completes.
    /// </summary>
    internal static unsafe void RecordOperator(TParser* parser, delegate*<double, double, double> function)
    {
        CompletePending(parser);
        *(delegate*<double, double, double>*)((nint)PushNode(parser, 3, 1) + 8) = function;
    }

    internal static unsafe void EndChain(TParser* parser)
    {
        CompletePending(parser);
        TParser1Wyrazenie* tree = PopNode(parser);
        PointerVector* list = (PointerVector*)((nint)parser + 472);
        // After the pop the marker is on top. It is freed and its slot takes the tree, so the
        // whole chain leaves one entry.
        TParser1Wyrazenie** marker = GetAt(list, GetSize(list) - 1);
        delete((void*)*(int*)marker);
        *(int*)marker = (int)tree;
    }

    /// <summary>
    /// A binary node under the top still without its right child takes the top as that child.
    /// </summary>
    internal static unsafe void CompletePending(TParser* parser)
    {
        PointerVector* list = (PointerVector*)((nint)parser + 472);
        // At least two entries are needed. The node below the top is the candidate, and a right
        // child of 0 marks it as waiting.
        int pending = *(int*)GetAt(list, GetSize(list) - 2);
        if (*(int*)pending == 3 && *(int*)(pending + 20) == 0)
        {
            *(int*)(pending + 20) = (int)PopNode(parser);
        }
    }

    /// <summary>
    /// Recursive. Kind 1 reads its constant, or with index i the value at offset 16 of variable i -
    /// 1; kind 2 applies its function to the left child; any other kind is evaluated as binary.
    /// </summary>
    internal static unsafe double EvaluateExpressionTree(TParser* parser, TParser1Wyrazenie* wyr)
    {
        TParser1Wyrazenie* left = (TParser1Wyrazenie*)*(int*)((nint)wyr + 16);
        switch (*(int*)wyr)
        {
            case 1:
                int variable = *(int*)((nint)wyr + 4);
                return variable == 0 ? *(double*)((nint)wyr + 8) : *(double*)((nint)GetAt((ParserVariableVector*)((nint)parser + 400), (uint)variable - 1) + 16);
            case 2:
                return (*(delegate*<double, double>*)((nint)wyr + 8))(EvaluateExpressionTree(parser, left));
        }

        TParser1Wyrazenie* right = (TParser1Wyrazenie*)*(int*)((nint)wyr + 20);
        return (*(delegate*<double, double, double>*)((nint)wyr + 8))(EvaluateExpressionTree(parser, left), EvaluateExpressionTree(parser, right));
    }

    /// <summary>
    /// The integrand of a typed f(x): Parser's tree at its variable x.
    /// </summary>
    internal static unsafe double ParsedFunction(double x)
    {
        // x is looked up without adding, so it must have been added earlier, as Form1's
        // constructor does. The root is slot 0 of the tree list, where Parse leaves it.
        sbyte* name = stackalloc sbyte[] { (sbyte)'x', 0 };
        *(double*)((nint)FindVariable(Parser, name, 0) + 16) = x;
        return EvaluateExpressionTree(Parser, (TParser1Wyrazenie*)*(int*)GetAt((PointerVector*)((nint)Parser + 472), 0));
    }
}
