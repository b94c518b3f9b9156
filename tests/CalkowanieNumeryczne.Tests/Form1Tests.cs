/*
 * Drives Form1 through its text boxes and buttons and checks the result label, FFT box and plot
 * panel. Open fills in the four inputs, each test clicks one button, and numbers are parsed with
 * the invariant culture so a decimal point is expected whatever the locale.
 */
using System.Globalization;
using CalkowanieNumeryczne;
using Xunit;

public class Form1Tests
{
    private static Form1 Open(string function, string a, string b, string n)
    {
        Form1 form = new Form1();
        // PerformClick raises Click only when the button can be selected, which needs a visible
        // form.
        form.Show();
        form.FunctionBox.Text = function;
        form.ABox.Text = a;
        form.BBox.Text = b;
        form.NBox.Text = n;
        return form;
    }

    private static double Result(Form1 form)
    {
        return double.Parse(form.ResultLabel.Text, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void IntegratesTheChosenFunction()
    {
        Form1 form = Open("x*x - 1.5*x", "0", "3", "1000");
        form.IntegrateButton.PerformClick();
        // The integral of x² − 1.5x over [0, 3] is 9 − 6.75 = 2.25; with n = 1000, four decimal
        // places must match.
        Assert.Equal(2.25, Result(form), 4);
        Assert.NotNull(form.PlotPanel.BackgroundImage);
    }

    [Fact]
    public void IntegratesATypedFunction()
    {
        Form1 form = Open("2*x + 1", "0", "1", "1");
        form.IntegrateButton.PerformClick();
        // Exact equality with n = 1: the integral of 2x + 1 over [0, 1] is 2, so one step must be
        // exact on a linear function.
        Assert.Equal(2.0, Result(form));
    }

    [Fact]
    public void TransformsSamplesOfTheFunction()
    {
        Form1 form = Open("1", "0", "1", "1");
        form.MBox.Text = "3";
        form.FftButton.PerformClick();
        // Expects 8 lines of the form "k: re im" for m = 3; eight samples of the constant 1 give 4
        // at k = 0 and 0 elsewhere.
        string[] lines = form.FftBox.Text.Trim().Split('\n');
        Assert.Equal(8, lines.Length);
        for (int k = 0; k < 8; k++)
        {
            string[] parts = lines[k].Trim().Split(' ');
            Assert.Equal(k + ":", parts[0]);
            Assert.Equal(k == 0 ? 4.0 : 0.0, double.Parse(parts[1], CultureInfo.InvariantCulture), 12);
            Assert.Equal(0.0, double.Parse(parts[2], CultureInfo.InvariantCulture), 12);
        }
    }

    [Fact]
    public void SolvesTheSystemOfThreeEquations()
    {
        Form1 form = Open("0", "0", "1", "1");
        form.SystemButton.PerformClick();
        Assert.Equal(6.0, Result(form), 12);
    }

    [Fact]
    public void MistakesShowAMessageAndNoResult()
    {
        // The inputs are a non-numeric bound, an empty function and n = 0; each must leave label
        // text that does not parse as a number.
        foreach (Form1 form in new[] { Open("x", "abc", "1", "10"), Open("", "0", "1", "10"), Open("x", "0", "1", "0") })
        {
            form.IntegrateButton.PerformClick();
            Assert.NotEmpty(form.ResultLabel.Text);
            Assert.False(double.TryParse(form.ResultLabel.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
        }
    }
}
