using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Lays out child views in a stack that is either vertically or horizontally oriented.
  /// </summary>
  public class StackLayoutProxy : LayoutProxy
  {
    // Fields.
    private Xamarin.Forms.StackLayout _stackLayout;
    private UIProperty<StackOrientationProxy> _orientation;
    private UIProperty<Double> _spacing;

    /// <summary>
    /// The orientation of the <see cref="StackLayoutProxy"/>, whether it is horizontally or vertically oriented.
    /// </summary>
    public Object orientation
    {
      get { return _orientation.Get(); }
      set { _orientation.Set(value); }
    }

    /// <summary>
    /// The amount of space that should exist between each child.
    /// </summary>
    public Object spacing
    {
      get { return _spacing.Get(); }
      set { _spacing.Set(value); }
    }

    // Constructors.

    internal StackLayoutProxy() : base(new Xamarin.Forms.StackLayout())
    {
      _stackLayout = _layout as Xamarin.Forms.StackLayout;
      View = _stackLayout;
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _children = new UIProperty<List<ViewProxy>>(
        proxy: this, parameters: parameters, name: "children",
        setter: v => { _stackLayout.Children.Clear(); foreach (var child in v) _stackLayout.Children.Add(child.View); },
        prepare: v => PrepareObjectToChildrenList(v));

      _orientation = new UIProperty<StackOrientationProxy>(
        proxy: this, parameters: parameters, name: nameof(orientation),
        getter: () => StackOrientationProxy.From(_stackLayout.Orientation),
        setter: v => { AssertionHelper.AssertNotNull(nameof(orientation), v); _stackLayout.Orientation = v.StackOrientation; });

      _spacing = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: nameof(spacing),
        getter: () => _stackLayout.Spacing / UIScale,
        setter: v => _stackLayout.Spacing = v * UIScale,
        assertion: v => AssertionHelper.AssertGE(v, 0));

      base.InitializeImpl(parameters);
    }
  }
}
