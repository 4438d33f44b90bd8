/*
 * Exposes a Xamarin.Forms Label to script code as a set of loosely typed properties. Each public
 * property forwards to a UIProperty that pairs a getter and a setter on the wrapped label, with
 * optional conversion and validation. The constructor installs the label as the proxy's view and
 * registers default values by property name. InitializeImpl then builds all thirteen UIProperty
 * fields from the incoming parameter dictionary and calls the base implementation last. Character
 * spacing and line height are stored on the label in scaled units and divided by UIScale again
 * when read.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace ExponentialIdle.Js {
  public class LabelProxy : ViewProxy {
    /// <summary>
    /// The native control that every UIProperty below reads from and writes to; the constructor
    /// makes it the proxy's View.
    /// </summary>
    private Label _label = new Label();
    private UIProperty<double> _characterSpacing;
    private UIProperty<FontAttributesProxy> _fontAttributes;
    private UIProperty<FontFamilyProxy> _fontFamily;
    private UIProperty<double> _fontSize;
    private UIProperty<TextAlignmentProxy> _horizontalTextAlignment;
    private UIProperty<LineBreakModeProxy> _lineBreakMode;
    private UIProperty<double> _lineHeight;
    private UIProperty<int> _maxLines;
    private UIProperty<ThicknessProxy> _padding;
    private UIProperty<string> _text;
    private UIProperty<ColorProxy> _textColor;
    private UIProperty<TextDecorationsProxy> _textDecorations;
    private UIProperty<TextAlignmentProxy> _verticalTextAlignment;

    /// <summary>
    /// Each public property is typed object so that script values of any type can arrive, and the
    /// UIProperty converts and checks them. Reading or writing one before InitializeImpl has
    /// created its backing field dereferences null.
    /// </summary>
    public object characterSpacing { get => _characterSpacing.Get(); set => _characterSpacing.Set(value); }
    public object fontAttributes { get => _fontAttributes.Get(); set => _fontAttributes.Set(value); }
    public object fontFamily { get => _fontFamily.Get(); set => _fontFamily.Set(value); }
    public object fontSize { get => _fontSize.Get(); set => _fontSize.Set(value); }
    public object horizontalTextAlignment { get => _horizontalTextAlignment.Get(); set => _horizontalTextAlignment.Set(value); }
    public object lineBreakMode { get => _lineBreakMode.Get(); set => _lineBreakMode.Set(value); }
    public object lineHeight { get => _lineHeight.Get(); set => _lineHeight.Set(value); }
    public object maxLines { get => _maxLines.Get(); set => _maxLines.Set(value); }
    public object padding { get => _padding.Get(); set => _padding.Set(value); }
    public object text { get => _text.Get(); set => _text.Set(value); }
    public object textColor { get => _textColor.Get(); set => _textColor.Set(value); }
    public object textDecorations { get => _textDecorations.Get(); set => _textDecorations.Set(value); }
    public object verticalTextAlignment { get => _verticalTextAlignment.Get(); set => _verticalTextAlignment.Set(value); }

    internal LabelProxy() {
      View = _label;

      // Defaults are keyed by the script-facing property name, and nameof keeps each key tied to
      // the public member above.
      SetDefaultValue(nameof(textColor), ColorProxy.TEXT);
      SetDefaultValue(nameof(fontSize), 18d);
      SetDefaultValue(nameof(fontFamily), FontFamilyProxy.CMU_REGULAR);
    }

    internal override void InitializeImpl(IDictionary<string, object> parameters) {
      // Script values are in unscaled units. With UIScale 2, a script value of 1.5 is stored as 3
      // and reads back as 1.5. Negative spacing is rejected.
      _characterSpacing = new UIProperty<double>(
        this,
        parameters,
        nameof(characterSpacing),
        () => _label.CharacterSpacing / UIScale,
        v => _label.CharacterSpacing = v * UIScale,
        validate: v => AssertionHelper.AssertGE(v, 0));
      _fontAttributes = new UIProperty<FontAttributesProxy>(
        this,
        parameters,
        nameof(fontAttributes),
        () => FontAttributesProxy.From(_label.FontAttributes),
        v => _label.FontAttributes = v.FontAttributes);
      _fontFamily = new UIProperty<FontFamilyProxy>(
        this,
        parameters,
        nameof(fontFamily),
        () => FontFamilyProxy.From(_label.FontFamily),
        v => _label.FontFamily = v.FontFamily);
      // Written sizes are multiplied by UIFontScale rather than UIScale. Zero is allowed and
      // negatives are rejected.
      _fontSize = new UIProperty<double>(
        this,
        parameters,
        nameof(fontSize),
        () => _label.FontSize / UIScale,
        v => _label.FontSize = v * UIFontScale,
        validate: v => AssertionHelper.AssertGE(v, 0));
      _horizontalTextAlignment = new UIProperty<TextAlignmentProxy>(
        this,
        parameters,
        nameof(horizontalTextAlignment),
        () => TextAlignmentProxy.From(_label.HorizontalTextAlignment),
        v => _label.HorizontalTextAlignment = v.TextAlignment);
      _lineBreakMode = new UIProperty<LineBreakModeProxy>(
        this,
        parameters,
        nameof(lineBreakMode),
        () => LineBreakModeProxy.From(_label.LineBreakMode),
        v => _label.LineBreakMode = v.LineBreakMode);
      _lineHeight = new UIProperty<double>(
        this,
        parameters,
        nameof(lineHeight),
        () => _label.LineHeight / UIScale,
        v => _label.LineHeight = v * UIScale,
        validate: v => AssertionHelper.AssertGE(v, 0));
      // The incoming object goes through TryConvertToInt32 so that a script number can reach the
      // int-typed property. Counts below zero are rejected.
      _maxLines = new UIProperty<int>(
        this,
        parameters,
        nameof(maxLines),
        () => _label.MaxLines,
        v => _label.MaxLines = v,
        convert: v => TryConvertToInt32(v),
        validate: v => AssertionHelper.AssertGE(v, 0));
      _padding = new UIProperty<ThicknessProxy>(
        this,
        parameters,
        nameof(padding),
        () => ThicknessProxy.From(_label.Padding),
        v => _label.Padding = v.ToThickness());
      _text = new UIProperty<string>(
        this,
        parameters,
        nameof(text),
        () => _label.Text,
        v => _label.Text = v);
      _textDecorations = new UIProperty<TextDecorationsProxy>(
        this,
        parameters,
        nameof(textDecorations),
        () => TextDecorationsProxy.From(_label.TextDecorations),
        v => _label.TextDecorations = v.TextDecorations);
      // The color proxy is not assigned directly. It binds itself to Label.TextColorProperty, so
      // the color is applied through the Xamarin.Forms binding system.
      _textColor = new UIProperty<ColorProxy>(
        this,
        parameters,
        nameof(textColor),
        () => ColorProxy.From(_label.TextColor),
        v => v.SetBinding(_label, Label.TextColorProperty));
      _verticalTextAlignment = new UIProperty<TextAlignmentProxy>(
        this,
        parameters,
        nameof(verticalTextAlignment),
        () => TextAlignmentProxy.From(_label.VerticalTextAlignment),
        v => _label.VerticalTextAlignment = v.TextAlignment);

      // This runs after every label property has been created, so the base step sees them all.
      base.InitializeImpl(parameters);
    }
  }
}
