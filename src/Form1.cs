/*
 * Builds a window that integrates, plots and Fourier-transforms a chosen f(x) over [a, b], and
 * shows in the label the number returned by Module1.RozwiazUkladTrzechRownanMetodaWyznacznikow.
 * The integrate and FFT buttons go through Run, which turns any FormatException from the input
 * checks or from the expression parser into the result label text. Both jobs read their numbers
 * first, then call SelectFunction so that Module1.FunctionPointer is set, and then sample that
 * pointer. Integrate also hands the pointer to Module1.IntegrandSolverPointer. The constructor
 * creates the shared Module1.Parser and its variable x, which a typed f(x) needs before it can be
 * evaluated.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace CalkowanieNumeryczne
{
    internal class Form1 : Form
    {
        internal readonly ComboBox FunctionBox = new ComboBox { Left = 60, Top = 10, Width = 300 };
        internal readonly TextBox ABox = new TextBox { Left = 60, Top = 40, Width = 80, Text = "0" };
        internal readonly TextBox BBox = new TextBox { Left = 180, Top = 40, Width = 80, Text = "3" };
        internal readonly TextBox NBox = new TextBox { Left = 300, Top = 40, Width = 60, Text = "100" };
        internal readonly TextBox MBox = new TextBox { Left = 400, Top = 40, Width = 40, Text = "3" };
        internal readonly Button IntegrateButton = new Button { Left = 10, Top = 70, Width = 100, Text = "Całkuj" };
        internal readonly Button FftButton = new Button { Left = 120, Top = 70, Width = 100, Text = "FFT" };
        internal readonly Button SystemButton = new Button { Left = 230, Top = 70, Width = 100, Text = "Układ 3x3" };
        internal readonly Label ResultLabel = new Label { Left = 10, Top = 105, Width = 560 };
        /// <summary>
        /// Integrate draws into a bitmap of this panel's client size and sets it as the background
        /// image, so the plot survives repaints without a Paint handler.
        /// </summary>
        internal readonly Panel PlotPanel = new Panel { Left = 10, Top = 130, Width = 360, Height = 300, BorderStyle = BorderStyle.FixedSingle, BackColor = Color.White };
        /// <summary>
        /// Transform writes one line per output index here.
        /// </summary>
        internal readonly TextBox FftBox = new TextBox { Left = 380, Top = 130, Width = 190, Height = 300, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

        public unsafe Form1()
        {
            Text = "Całkowanie numeryczne";
            ClientSize = new Size(580, 440);
            // The order of the items matters: SelectFunction maps indices 0, 1 and 2 to fixed
            // functions and parses any text that equals none of them.
            FunctionBox.Items.AddRange(new object[] { "x*x - 1.5*x", "cos(x*x*x*x*x - x)", "0" });
            FunctionBox.SelectedIndex = 0;
            Controls.AddRange(new Control[]
            {
                new Label { Left = 10, Top = 13, Width = 45, Text = "f(x) =" }, FunctionBox,
                new Label { Left = 10, Top = 43, Width = 45, Text = "a =" }, ABox,
                new Label { Left = 150, Top = 43, Width = 30, Text = "b =" }, BBox,
                new Label { Left = 270, Top = 43, Width = 30, Text = "n =" }, NBox,
                new Label { Left = 370, Top = 43, Width = 30, Text = "m =" }, MBox,
                IntegrateButton, FftButton, SystemButton, ResultLabel, PlotPanel, FftBox,
            });
            // These two go through Run, so bad input only changes the label; the system button
            // calls Module1 directly and is not wrapped.
            IntegrateButton.Click += (sender, e) => Run(Integrate);
            FftButton.Click += (sender, e) => Run(Transform);
            SystemButton.Click += (sender, e) => ResultLabel.Text = Module1.RozwiazUkladTrzechRownanMetodaWyznacznikow().ToString(CultureInfo.InvariantCulture);
            // Parser creation happens once here, and SelectFunction relies on Module1.Parser being
            // set before a typed f(x) is parsed.
            Module1.RegisterIntegrator();
            Module1.RegisterQuadraticFunction();
            Module1.Parser = Module1.CreateParser();
            // AddVariable takes a zero-terminated byte name. ParsedFunction later finds x with
            // FindVariable without adding it, so this must run before any typed f(x) is evaluated.
            sbyte* name = stackalloc sbyte[] { (sbyte)'x', 0 };
            Module1.AddVariable(Module1.Parser, name);
        }

        /// <summary>
        /// A mistake shows its message in the result label and nothing is computed.
        /// </summary>
        private void Run(Action job)
        {
            // Only FormatException is caught; any other exception from the job passes through
            // unhandled here.
            try
            {
                job();
            }
            catch (FormatException exception)
            {
                ResultLabel.Text = exception.Message;
            }
        }

        private static double Number(TextBox box, string name)
        {
            // The invariant culture fixes the decimal separator to '.', so "2.5" parses and "2,5"
            // is rejected with the field's name in the message.
            if (!double.TryParse(box.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                throw new FormatException(name + " is not a number");
            }

            return value;
        }

        private static int WholeNumber(TextBox box, string name, int least, int most)
        {
            // Text that is not an int fails, and so does a value outside [least, most]: with 1 to
            // 10, both 0 and 11 fail, and the message states the range.
            if (!int.TryParse(box.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) || value < least || value > most)
            {
                throw new FormatException(name + " must be a whole number from " + least + " to " + most);
            }

            return value;
        }

        /// <summary>
        /// Points FunctionPointer at the chosen item's function, or parses any other text.
        /// </summary>
        private unsafe void SelectFunction()
        {
            // IndexOf compares the box text with the items. A picked item, or the same text typed
            // by hand, selects a fixed function; anything else gives -1.
            switch (FunctionBox.Items.IndexOf(FunctionBox.Text))
            {
                case 0:
                    Module1.RegisterQuadraticFunction();
                    break;
                case 1:
                    Module1.FunctionPointer = &Module1.CosineFunction;
                    break;
                case 2:
                    Module1.FunctionPointer = &Module1.ConstantZero;
                    break;
                default:
                    // Parse throws FormatException for empty or malformed text before the next
                    // line runs, so Run reports the error and FunctionPointer keeps its previous
                    // target.
                    Module1.Parse(Module1.Parser, FunctionBox.Text);
                    Module1.FunctionPointer = &Module1.ParsedFunction;
                    break;
            }
        }

        private unsafe void Integrate()
        {
            // All three inputs are checked before anything is allocated, so a bad field leaves the
            // previous plot in place.
            double a = Number(ABox, "a");
            double b = Number(BBox, "b");
            // n goes to the integrator and also sets the plot to n + 1 points, joined by n
            // segments.
            int n = WholeNumber(NBox, "n", 1, 10000000);
            SelectFunction();
            ResultLabel.Text = Module1.IntegrandSolverPointer(Module1.FunctionPointer, a, b, n).ToString(CultureInfo.InvariantCulture);
            // A native Point2D vector is built by hand: allocate its block, construct its aux
            // object, give InitializeBuffer n + 1, then fill it.
            Point2DVector* points = (Point2DVector*)Module1.@new((uint)sizeof(Point2DVector));
            Module1.ConstructVector((std._Container_base_aux*)points);
            Module1.InitializeBuffer(points, (uint)n + 1);
            SizedBlock16 zero;
            *(int*)((nint)points + 16) = (int)Module1.FillRange(points, (SizedBlock16*)*(int*)((nint)points + 12), (uint)n + 1, Module1.SetZeroPoint(&zero));
            // Starting at the extremes lets the first sample set both bounds, and the bounds fix
            // the vertical scale.
            double low = double.MaxValue;
            double high = double.MinValue;
            for (uint i = 0; i <= n; i++)
            {
                // With a = 0, b = 3 and n = 100, x = 0.03 i runs from 0 at i = 0 to exactly b at i
                // = 100; i * (b - a) is computed in double.
                double x = a + i * (b - a) / n;
                double y = Module1.FunctionPointer(x);
                Module1.SetPoint(Module1.GetAt(points, i), x, y);
                low = Math.Min(low, y);
                high = Math.Max(high, y);
            }

            SizedBlock16 origin;
            // origin is the plot's lower-left corner in function units.
            Module1.SetPoint(&origin, a, low);
            // x = a maps to pixel 0 and x = b to width - 1. When b equals a, or every y is equal,
            // the divisor 1 keeps the scale finite, and the points fall on one column or on the
            // bottom row.
            double scaleX = (PlotPanel.ClientSize.Width - 1) / (b == a ? 1.0 : b - a);
            double scaleY = (PlotPanel.ClientSize.Height - 1) / (high == low ? 1.0 : high - low);
            PointF[] pixels = new PointF[n + 1];
            Point2DIterator iterator;
            Point2DIterator end;
            Module1.GetEnd(points, &end);
            int k = 0;
            // The current element's address sits at offset 4 in both the iterator and end, so the
            // loop runs until the two addresses meet. AdvanceIterator steps 16 bytes, one point.
            for (Module1.GetBegin(points, &iterator); *(int*)((nint)(&iterator) + 4) != *(int*)((nint)(&end) + 4); Module1.AdvanceIterator(&iterator, 1))
            {
                SizedBlock16* point = (SizedBlock16*)*(int*)((nint)(&iterator) + 4);
                Module1.SubtractPoint(point, &origin);
                // Once SubtractPoint has applied origin (a, low), x is read at offset 0 and y at
                // 8. y is flipped because screen rows grow downward: y = low lands on row height -
                // 1 and y = high on row 0.
                pixels[k++] = new PointF((float)(*(double*)point * scaleX), (float)(PlotPanel.ClientSize.Height - 1 - *(double*)((nint)point + 8) * scaleY));
            }

            // The native vector can go now because its points are already copied into the managed
            // pixels array; the three calls undo the setup in reverse.
            Module1.ClearBuffer(points);
            Module1.ReleaseNodeBuffer((NodeBufferHolder*)points);
            Module1.delete(points);
            Bitmap plot = new Bitmap(PlotPanel.ClientSize.Width, PlotPanel.ClientSize.Height);
            using (Graphics graphics = Graphics.FromImage(plot))
            {
                graphics.DrawLines(Pens.Blue, pixels);
            }

            // The previous bitmap is disposed before it is replaced, so no run leaves its GDI+
            // bitmap for the finalizer.
            PlotPanel.BackgroundImage?.Dispose();
            PlotPanel.BackgroundImage = plot;
        }

        private unsafe void Transform()
        {
            double a = Number(ABox, "a");
            double b = Number(BBox, "b");
            // m is capped at 10, so count = 2^m runs from 2 to 1024 samples; for example m = 3
            // gives 8.
            int m = WholeNumber(MBox, "m", 1, 10);
            SelectFunction();
            uint count = 1u << m;
            DoubleVector* re = (DoubleVector*)Module1.@new((uint)sizeof(DoubleVector));
            DoubleVector* im = (DoubleVector*)Module1.@new((uint)sizeof(DoubleVector));
            Module1.ConstructVector((std._Container_base_aux*)re);
            Module1.InitializeBuffer(re, 0);
            Module1.ConstructVector((std._Container_base_aux*)im);
            Module1.InitializeBuffer(im, 0);
            Module1.Resize(re, count);
            Module1.Resize(im, count);
            // Samples are spaced (b - a) / count from a, so b itself is never sampled: a = 0, b =
            // 3, m = 3 gives a step of 0.375 and a last sample at 2.625.
            for (uint k = 0; k < count; k++)
            {
                *Module1.GetAt(re, k) = Module1.FunctionPointer(a + k * (b - a) / count);
            }

            // The results are read back from the same re and im storage, from their first
            // elements.
            Module1.FastFourierTransform(1, m, Module1.GetAt(re, 0), Module1.GetAt(im, 0));
            StringBuilder lines = new StringBuilder();
            for (uint k = 0; k < count; k++)
            {
                // Each line holds the index, then the real and imaginary values to six significant
                // digits.
                lines.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0}: {1:G6} {2:G6}", k, *Module1.GetAt(re, k), *Module1.GetAt(im, k)));
            }

            FftBox.Text = lines.ToString();
            ResultLabel.Text = "FFT of " + count + " samples";
            // Each vector is released in the reverse of its setup.
            Module1.ClearBuffer(re);
            Module1.ReleaseLinkBuffer((LinkBufferHolder*)re);
            Module1.delete(re);
            Module1.ClearBuffer(im);
            Module1.ReleaseLinkBuffer((LinkBufferHolder*)im);
            Module1.delete(im);
        }
    }
}
