// Stand-in for the CSharpMath rendering types the game names (alignment, painters, typefaces).
// The painters and text atoms only name the kinds of view; nothing is painted here.
using System.Collections.Generic;
using Typography.OpenFont;

namespace CSharpMath.Rendering.FrontEnd
{
    public enum TextAlignment
    {
        Top,
        Left,
        Right,
        Bottom,
        Center,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}

namespace CSharpMath.Rendering.Text
{
    public class TextAtom
    {
    }
}

namespace CSharpMath.SkiaSharp
{
    public class MathPainter
    {
    }

    public class TextPainter
    {
    }
}

namespace CSharpMath.Rendering.BackEnd
{
    /// <summary>
    /// The fonts looked in for glyphs, the supplements after the math font.
    /// </summary>
    public class Typefaces
    {
        readonly List<Typeface> _supplements = new List<Typeface>();

        public void AddSupplement(Typeface typeface) => _supplements.Add(typeface);
    }
}

namespace CSharpMath
{
    public static class Settings
    {
        public static Rendering.BackEnd.Typefaces GlobalTypefaces { get; } = new Rendering.BackEnd.Typefaces();
    }
}
