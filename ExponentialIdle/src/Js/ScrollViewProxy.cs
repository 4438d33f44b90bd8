using Xamarin.Forms;
using System;
using System.Collections.Generic;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// A layout that lets scrolling if there is too much content to fit in the available space.
  /// </summary>
  public class ScrollViewProxy : LayoutProxy
  {
    private ScrollView _scrollView;
    private UIProperty<ScrollBarVisibilityProxy> _horizontalScrollBarVisibility;
    private UIProperty<ScrollBarVisibilityProxy> _verticalScrollBarVisibility;
    private UIProperty<ScrollOrientationProxy> _orientation;
    private UIProperty<Double> _scrollX;
    private UIProperty<Double> _scrollY;
    private UIProperty<Action> _onScrolled;

    /// <summary>
    /// The view to be embedded inside the <see cref="ScrollView"/>. The <paramref name="value"/> can be a single <see cref="ViewProxy"/> object, or an array of <see cref="ViewProxy"/> objects with length of at most 1.
    /// </summary>
    public Object content
    {
      // Returns the first child, or null when the children list is null or empty.
      get { return _children.Get() != null && _children.Get().Count >= 1 ? _children.Get()[0] : null; }
      // Setting content wraps the value in a one-element array, so content and children share the
      // same storage.
      set { _children.Set(new Object[] { value }); }
    }

    /// <summary>
    /// The visibility of the horizontal scroll bar.
    /// </summary>
    public Object horizontalScrollBarVisibility
    {
      get { return _horizontalScrollBarVisibility.Get(); }
      set { _horizontalScrollBarVisibility.Set(value); }
    }

    /// <summary>
    /// The visibility of the vertical scroll bar.
    /// </summary>
    public Object verticalScrollBarVisibility
    {
      get { return _verticalScrollBarVisibility.Get(); }
      set { _verticalScrollBarVisibility.Set(value); }
    }

    /// <summary>
    /// Indicates whether scrolling is in vertical or horizontal direction.
    /// </summary>
    public Object orientation
    {
      get { return _orientation.Get(); }
      set { _orientation.Set(value); }
    }

    /// <summary>
    /// The horizontal scroll position.
    /// </summary>
    public Object scrollX
    {
      get { return _scrollX.Get(); }
      set { _scrollX.Set(value); }
    }

    /// <summary>
    /// The vertical scroll position.
    /// </summary>
    public Object scrollY
    {
      get { return _scrollY.Get(); }
      set { _scrollY.Set(value); }
    }

    /// <summary>
    /// The action called when the ScrollView has been scrolled.
    /// </summary>
    public Object onScrolled
    {
      get { return _onScrolled.Get(); }
      set { _onScrolled.Set(value); }
    }

    // Constructors.

    internal ScrollViewProxy() : base(new ScrollView())
    {
      _scrollView = _layout as ScrollView;
      View = _scrollView;
      _scrollView.Scrolled += (s, e) => OnScrolled();
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _children = new UIProperty<List<ViewProxy>>(
        proxy: this, parameters: parameters, name: "children",
        setter: v => { if (v.Count > 1) ExceptionHelper.Throw("'ScrollView' can have at most 1 child."); if (v.Count == 1) _scrollView.Content = v[0].View; else _scrollView.Content = null; },
        prepare: v => PrepareObjectToChildrenList(v));

      _horizontalScrollBarVisibility = new UIProperty<ScrollBarVisibilityProxy>(
        proxy: this, parameters: parameters, name: "horizontalScrollBarVisibility",
        getter: () => ScrollBarVisibilityProxy.From(_scrollView.HorizontalScrollBarVisibility),
        setter: v => _scrollView.HorizontalScrollBarVisibility = v.ScrollBarVisibility);

      _verticalScrollBarVisibility = new UIProperty<ScrollBarVisibilityProxy>(
        proxy: this, parameters: parameters, name: "verticalScrollBarVisibility",
        getter: () => ScrollBarVisibilityProxy.From(_scrollView.VerticalScrollBarVisibility),
        setter: v => _scrollView.VerticalScrollBarVisibility = v.ScrollBarVisibility);

      _orientation = new UIProperty<ScrollOrientationProxy>(
        proxy: this, parameters: parameters, name: "orientation",
        getter: () => ScrollOrientationProxy.From(_scrollView.Orientation),
        setter: v => _scrollView.Orientation = v.ScrollOrientation);

      _scrollX = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: "scrollX",
        getter: () => _scrollView.ScrollX,
        assertion: v => ExceptionHelper.Throw("'scrollX' cannot be modified."));

      _scrollY = new UIProperty<Double>(
        proxy: this, parameters: parameters, name: "scrollY",
        getter: () => _scrollView.ScrollY,
        assertion: v => ExceptionHelper.Throw("'scrollY' cannot be modified."));

      _onScrolled = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onScrolled");

      // The content parameter must be handled after _children is created, because the content
      // setter writes to it. It is removed afterwards so base initialization does not handle it
      // again.
      if (parameters.ContainsKey("content"))
      {
        CreateSetter("content", parameters["content"], v => content = v);
        parameters.Remove("content");
      }

      base.InitializeImpl(parameters);
    }

    /// <summary>
    /// Both positions are refreshed before the callback runs, so onScrolled reads the current
    /// scroll offsets.
    /// </summary>
    internal virtual void OnScrolled()
    {
      _scrollX.FetchValue();
      _scrollY.FetchValue();
      RegisterForTemporaryModel(() => _onScrolled.Get()?.Invoke());
    }
  }
}
