// Stand-in for CSharpMath.Forms' views (MathView, TextView and their BaseView): views that hold
// their LaTeX and its look. Nothing is drawn without a phone screen; a MathView's LaTeX is parsed
// by the real CSharpMath parser, which gives its ErrorMessage.
using Xamarin.Forms;
using CSharpMath.Atom;
using TextAlignment = CSharpMath.Rendering.FrontEnd.TextAlignment;
using CSharpMath.Rendering.Text;
using CSharpMath.SkiaSharp;

namespace CSharpMath.Forms
{
    public class BaseView<TPainter, TContent> : View
    {
        public static readonly BindableProperty LaTeXProperty =
            BindableProperty.Create(nameof(LaTeX), typeof(string), typeof(BaseView<TPainter, TContent>), null,
                propertyChanged: (b, o, n) => ((BaseView<TPainter, TContent>)b).OnLaTeXChanged((string)n));

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(float), typeof(BaseView<TPainter, TContent>), 20f);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BaseView<TPainter, TContent>), Color.Black);

        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(BaseView<TPainter, TContent>), TextAlignment.Center);

        public string LaTeX
        {
            get => (string)GetValue(LaTeXProperty);
            set => SetValue(LaTeXProperty, value);
        }

        public float FontSize
        {
            get => (float)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public TextAlignment TextAlignment
        {
            get => (TextAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public float Magnification { get; set; } = 1;
        public float DisplacementX { get; set; }
        public float DisplacementY { get; set; }
        public CSharpMath.Structures.Thickness Padding { get; set; }

        /// <summary>
        /// Why the LaTeX could not be read, or null when it could.
        /// </summary>
        public string ErrorMessage { get; protected set; }

        protected virtual void OnLaTeXChanged(string latex)
        {
        }
    }

    public class MathView : BaseView<MathPainter, MathList>
    {
        protected override void OnLaTeXChanged(string latex)
        {
            ErrorMessage = LaTeXParser.MathListFromLaTeX(latex ?? "").Error;
        }
    }

    public class TextView : BaseView<TextPainter, TextAtom>
    {
    }
}
