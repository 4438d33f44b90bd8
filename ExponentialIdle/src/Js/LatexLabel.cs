/*
 * Wraps a CSharpMath TextView that renders LaTeX and exposes it to script code through loosely
 * typed properties, each backed by a UIProperty getter/setter pair on the view. The constructor
 * sets the view and registers defaults, and InitializeImpl builds the properties from the
 * parameter dictionary before calling the base implementation. CSharpMath stores one combined
 * alignment value for both axes, while scripts see separate horizontal and vertical Xamarin.Forms
 * alignments. The helper methods therefore split that value into its two axes and rebuild it
 * whenever one axis changes. Padding is converted between the Xamarin.Forms and CSharpMath
 * thickness types in the same way.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace ExponentialIdle.Js {
  public class LatexLabel : ViewProxy {
    /// <summary>
    /// The LaTeX rendering view. Its single TextAlignment value holds both axes, so the two
    /// alignment properties below read and write the same field.
    /// </summary>
    private CSharpMath.Forms.TextView _label = new CSharpMath.Forms.TextView();
    private UIProperty<float> _displacementX;
    private UIProperty<float> _displacementY;
    private UIProperty<float> _fontSize;
    private UIProperty<TextAlignmentProxy> _horizontalTextAlignment;
    private UIProperty<float> _magnification;
    private UIProperty<ThicknessProxy> _padding;
    private UIProperty<string> _text;
    private UIProperty<ColorProxy> _textColor;
    private UIProperty<TextAlignmentProxy> _verticalTextAlignment;

    public object displacementX { get => _displacementX.Get(); set => _displacementX.Set(value); }
    public object displacementY { get => _displacementY.Get(); set => _displacementY.Set(value); }
    public object fontSize { get => _fontSize.Get(); set => _fontSize.Set(value); }
    public object horizontalTextAlignment { get => _horizontalTextAlignment.Get(); set => _horizontalTextAlignment.Set(value); }
    public object magnification { get => _magnification.Get(); set => _magnification.Set(value); }
    public object padding { get => _padding.Get(); set => _padding.Set(value); }
    public object text { get => _text.Get(); set => _text.Set(value); }
    public object textColor { get => _textColor.Get(); set => _textColor.Set(value); }
    public object verticalTextAlignment { get => _verticalTextAlignment.Get(); set => _verticalTextAlignment.Set(value); }

    internal LatexLabel() {
      View = _label;

      // Both alignments default to START. GetTextAlignment combines that pair into BottomLeft,
      // because vertical Start means bottom here.
      SetDefaultValue(nameof(fontSize), 13f);
      SetDefaultValue(nameof(textColor), ColorProxy.TEXT);
      SetDefaultValue(nameof(horizontalTextAlignment), TextAlignmentProxy.START);
      SetDefaultValue(nameof(verticalTextAlignment), TextAlignmentProxy.START);
    }

    internal override void InitializeImpl(IDictionary<string, object> parameters) {
      // Magnification is passed to the view without UI scaling, and only negative values are
      // rejected.
      _magnification = new UIProperty<float>(
        this,
        parameters,
        nameof(magnification),
        () => _label.Magnification,
        v => _label.Magnification = v,
        convert: TryConvertToFloat,
        validate: v => AssertionHelper.AssertGE(v, 0));
      // Setting the horizontal axis reads the view's current alignment so that its vertical axis
      // is kept. Example: the current value is TopLeft and the new value is End.
      // GetVerticalTextAlignment(TopLeft) gives End, and GetTextAlignment(End, End) then yields
      // TopRight.
      _horizontalTextAlignment = new UIProperty<TextAlignmentProxy>(
        this,
        parameters,
        nameof(horizontalTextAlignment),
        () => TextAlignmentProxy.From(GetHorizontalTextAlignment(_label.TextAlignment)),
        v => _label.TextAlignment = ReplaceHorizontalAlignment(_label.TextAlignment, v.TextAlignment));
      // Displacements may be negative to shift the text in either direction.
      _displacementX = new UIProperty<float>(
        this,
        parameters,
        nameof(displacementX),
        () => _label.DisplacementX,
        v => _label.DisplacementX = v,
        convert: TryConvertToFloat);
      // Like displacementX, this is stored as given, with no UI scaling and no range check.
      _displacementY = new UIProperty<float>(
        this,
        parameters,
        nameof(displacementY),
        () => _label.DisplacementY,
        v => _label.DisplacementY = v,
        convert: TryConvertToFloat);
      // FontSize is a float on this view, so the double UIScale is cast. With UIScale 1.5, the
      // default 13 becomes 19.5 on the view and reads back as 13.
      _fontSize = new UIProperty<float>(
        this,
        parameters,
        nameof(fontSize),
        () => _label.FontSize / (float)UIScale,
        v => _label.FontSize = (float)(v * UIScale),
        convert: TryConvertToFloat,
        validate: v => AssertionHelper.AssertGE(v, 0));
      _padding = new UIProperty<ThicknessProxy>(
        this,
        parameters,
        nameof(padding),
        () => ThicknessProxy.From(ToXamarinThickness(_label.Padding)),
        v => {
          // Null is rejected before ToThickness is called on the proxy.
          AssertionHelper.AssertNotNull(nameof(padding), v);
          // The value goes through a Xamarin.Forms Thickness first, then each side is narrowed to
          // float for the CSharpMath thickness.
          _label.Padding = ToLatexThickness(v.ToThickness());
        });
      // The script's text property maps to the view's LaTeX source string, not to plain text.
      _text = new UIProperty<string>(
        this,
        parameters,
        nameof(text),
        () => _label.LaTeX,
        v => _label.LaTeX = v);
      // Binds the color to the TextColorProperty declared on CSharpMath's BaseView for this
      // painter and atom type, instead of assigning it.
      _textColor = new UIProperty<ColorProxy>(
        this,
        parameters,
        nameof(textColor),
        () => ColorProxy.From(_label.TextColor),
        v => v.SetBinding(_label, CSharpMath.Forms.BaseView<CSharpMath.SkiaSharp.TextPainter, CSharpMath.Rendering.Text.TextAtom>.TextColorProperty));
      // Mirrors the horizontal setter: the view's current horizontal axis is kept and only the
      // vertical axis is replaced.
      _verticalTextAlignment = new UIProperty<TextAlignmentProxy>(
        this,
        parameters,
        nameof(verticalTextAlignment),
        () => TextAlignmentProxy.From(GetVerticalTextAlignment(_label.TextAlignment)),
        v => _label.TextAlignment = ReplaceVerticalAlignment(_label.TextAlignment, v.TextAlignment));

      base.InitializeImpl(parameters);
    }

    /// <summary>
    /// Maps the combined alignment to its horizontal axis. The three left variants give Start,
    /// Center, Top and Bottom give Center, and the three right variants give End. Any other value
    /// falls back to Start.
    /// </summary>
    private Xamarin.Forms.TextAlignment GetHorizontalTextAlignment(CSharpMath.Rendering.FrontEnd.TextAlignment alignment) {
      return
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.BottomLeft ||
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Left ||
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.TopLeft
        ? Xamarin.Forms.TextAlignment.Start
        : alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Center ||
          alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Top ||
          alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Bottom
          ? Xamarin.Forms.TextAlignment.Center
          : alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.BottomRight ||
            alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Right ||
            alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.TopRight
            ? Xamarin.Forms.TextAlignment.End
            : Xamarin.Forms.TextAlignment.Start;
    }

    /// <summary>
    /// Maps the combined alignment to its vertical axis, where Start means bottom and End means
    /// top. The bottom row gives Start, and Left, Center and Right give Center. The top row gives
    /// End, and any other value falls back to Start.
    /// </summary>
    private Xamarin.Forms.TextAlignment GetVerticalTextAlignment(CSharpMath.Rendering.FrontEnd.TextAlignment alignment) {
      return
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.BottomLeft ||
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Bottom ||
        alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.BottomRight
        ? Xamarin.Forms.TextAlignment.Start
        : alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Left ||
          alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Center ||
          alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Right
          ? Xamarin.Forms.TextAlignment.Center
          : alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.TopLeft ||
            alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.Top ||
            alignment == CSharpMath.Rendering.FrontEnd.TextAlignment.TopRight
            ? Xamarin.Forms.TextAlignment.End
            : Xamarin.Forms.TextAlignment.Start;
    }

    /// <summary>
    /// Keeps the vertical axis of current and puts in the new horizontal one;
    /// ReplaceVerticalAlignment does the reverse.
    /// </summary>
    private CSharpMath.Rendering.FrontEnd.TextAlignment ReplaceHorizontalAlignment(
      CSharpMath.Rendering.FrontEnd.TextAlignment current, Xamarin.Forms.TextAlignment horizontal) {
      return GetTextAlignment(horizontal, GetVerticalTextAlignment(current));
    }

    private CSharpMath.Rendering.FrontEnd.TextAlignment ReplaceVerticalAlignment(
      CSharpMath.Rendering.FrontEnd.TextAlignment current, Xamarin.Forms.TextAlignment vertical) {
      return GetTextAlignment(GetHorizontalTextAlignment(current), vertical);
    }

    /// <summary>
    /// The inverse of the two getters: each horizontal/vertical pair picks one of nine combined
    /// values, for example (Center, End) gives Top. A value outside Start, Center and End on either
    /// axis falls through to Center.
    /// </summary>
    private CSharpMath.Rendering.FrontEnd.TextAlignment GetTextAlignment(
      Xamarin.Forms.TextAlignment horizontal, Xamarin.Forms.TextAlignment vertical) {
      switch (horizontal) {
        case Xamarin.Forms.TextAlignment.Start: {
          switch (vertical) {
            case Xamarin.Forms.TextAlignment.Start:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.BottomLeft;

            case Xamarin.Forms.TextAlignment.Center:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.Left;

            case Xamarin.Forms.TextAlignment.End:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.TopLeft;
          }
        } break;

        case Xamarin.Forms.TextAlignment.Center: {
          switch (vertical) {
            case Xamarin.Forms.TextAlignment.Start:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.Bottom;

            case Xamarin.Forms.TextAlignment.Center:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.Center;

            case Xamarin.Forms.TextAlignment.End:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.Top;
          }
        } break;

        case Xamarin.Forms.TextAlignment.End: {
          switch (vertical) {
            case Xamarin.Forms.TextAlignment.Start:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.BottomRight;

            case Xamarin.Forms.TextAlignment.Center:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.Right;

            case Xamarin.Forms.TextAlignment.End:
              return CSharpMath.Rendering.FrontEnd.TextAlignment.TopRight;
          }
        } break;
      }

      // Shouldn't reach here.
      return CSharpMath.Rendering.FrontEnd.TextAlignment.Center;
    }

    /// <summary>
    /// Narrows each double side to float for CSharpMath. ToXamarinThickness widens the sides back
    /// for the padding getter.
    /// </summary>
    private CSharpMath.Structures.Thickness ToLatexThickness(Xamarin.Forms.Thickness t)
      => new CSharpMath.Structures.Thickness((float)t.Left, (float)t.Top, (float)t.Right, (float)t.Bottom);

    private Xamarin.Forms.Thickness ToXamarinThickness(CSharpMath.Structures.Thickness t)
      => new Xamarin.Forms.Thickness(t.Left, t.Top, t.Right, t.Bottom);
  }
}
