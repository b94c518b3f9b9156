/*
 * Exercises the parser directly. xUnit builds a new instance per test, so each test gets a fresh
 * parser with one variable x, sets x through the record FindVariable returns, and checks values,
 * associativity, the tree left behind and recovery after errors.
 */
using System;
using Xunit;

public unsafe class ParserTests
{
    private readonly TParser* parser = Module1.CreateParser();

    public ParserTests()
    {
        sbyte* name = stackalloc sbyte[] { (sbyte)'x', 0 };
        Module1.AddVariable(parser, name);
    }

    private void SetX(double x)
    {
        sbyte* name = stackalloc sbyte[] { (sbyte)'x', 0 };
        *(double*)((nint)Module1.FindVariable(parser, name, 0) + 16) = x;
    }

    private bool IsValidTree(TParser1Wyrazenie* wyr)
    {
        // Recurses into the child at offset 16 unless kind is 1, and into offset 20 only when kind
        // is 3, checking each node with IsValidExpression.
        int kind = *(int*)wyr;
        return Module1.IsValidExpression(parser, wyr)
            && (kind == 1 || IsValidTree((TParser1Wyrazenie*)*(int*)((nint)wyr + 16)))
            && (kind != 3 || IsValidTree((TParser1Wyrazenie*)*(int*)((nint)wyr + 20)));
    }

    [Fact]
    public void ParsesAndEvaluatesTypedFunctions()
    {
        Assert.Equal(11.5, Module1.Parse(parser, "2*(3+4) - 10/4"));
        SetX(1);
        Assert.Equal(1.0, Module1.Parse(parser, "cos(x*x*x*x*x - x)"));
    }

    [Fact]
    public void OperatorsAssociateLeftAndFunctionsTakeTheirArguments()
    {
        // Left association gives (8 − 3) − 2 = 3; grouping from the right would give 7.
        Assert.Equal(3.0, Module1.Parse(parser, "8 - 3 - 2"));
        SetX(1);
        Assert.Equal(8.0, Module1.Parse(parser, "pow(x + 1, 3)"));
        SetX(3);
        Assert.Equal(-6.0, Module1.Parse(parser, "-x*2"));
    }

    [Fact]
    public void ParseLeavesOneValidTreeThatEvaluatesLikeTheParse()
    {
        SetX(2);
        // At x = 2 this is 8 − 2 − 0.375 + 4 + 4 = 13.625, since 3·1/4/2 = 0.375 and − −sqrt(16)
        // adds 4.
        double parsed = Module1.Parse(parser, "8 - x - 3*(x - 1)/4/x + pow(2, x) - -sqrt(x*8)");
        PointerVector* trees = (PointerVector*)((nint)parser + 472);
        Assert.Equal(1u, Module1.GetSize(trees));
        TParser1Wyrazenie* tree = (TParser1Wyrazenie*)*(int*)Module1.GetAt(trees, 0);
        Assert.True(IsValidTree(tree));
        Assert.Equal(parsed, Module1.EvaluateExpressionTree(parser, tree));
        Assert.Equal(13.625, parsed, 12);
    }

    [Fact]
    public void MistakesThrowWithAMessageAndTheNextParseWorks()
    {
        foreach (string text in new[] { "", "2 * y", "sin(x + 1", "2 # 3", "pow(2)" })
        {
            FormatException mistake = Assert.Throws<FormatException>(() => Module1.Parse(parser, text));
            Assert.NotEmpty(mistake.Message);
            // A failed parse must leave nothing behind: the next parse works and exactly one tree
            // remains.
            Assert.Equal(5.0, Module1.Parse(parser, "2 + 3"));
            Assert.Equal(1u, Module1.GetSize((PointerVector*)((nint)parser + 472)));
        }
    }
}
