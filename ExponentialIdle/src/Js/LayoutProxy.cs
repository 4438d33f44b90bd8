/*
 * Exposes a Xamarin.Forms Layout to script code and keeps a list of child view proxies under it.
 * Properties go through UIProperty wrappers built in InitializeImpl. Both update passes run on
 * this proxy first and then on each child in list order. PrepareObjectToChildrenList turns a
 * script array into that child list and moves parent links from the old children to the new ones.
 */
using System.Collections.Generic;

using Xamarin.Forms;

namespace ExponentialIdle.Js {
  public class LayoutProxy : ViewProxy {
    /// <summary>
    /// Protected so that subclasses can reach the concrete layout passed to the constructor.
    /// </summary>
    protected Layout _layout;
    private UIProperty<bool> _cascadeInputTransparent;
    private UIProperty<bool> _isClippedToBounds;
    private UIProperty<ThicknessProxy> _padding;
    /// <summary>
    /// This field is internal and is not created in this class's InitializeImpl, so the code here
    /// checks it for null before use.
    /// </summary>
    internal UIProperty<List<ViewProxy>> _children;
    private UIProperty<System.Action> _onLayoutChanged;

    public object cascadeInputTransparent { get => _cascadeInputTransparent.Get(); set => _cascadeInputTransparent.Set(value); }
    public object isClippedToBounds { get => _isClippedToBounds.Get(); set => _isClippedToBounds.Set(value); }
    public object padding { get => _padding.Get(); set => _padding.Set(value); }
    /// <summary>
    /// The getter hands out a read-only wrapper, so script code cannot change the list except
    /// through the setter.
    /// </summary>
    public object children { get => _children.Get().AsReadOnly(); set => _children.Set(value); }
    public object onLayoutChanged { get => _onLayoutChanged.Get(); set => _onLayoutChanged.Set(value); }

    internal LayoutProxy(Layout layout) {
      _layout = layout;

      // The callback is looked up when the event fires, not when the handler is subscribed, so
      // later changes to onLayoutChanged take effect. An unset callback does nothing.
      _layout.LayoutChanged += (s, e) => {
        RegisterForTemporaryModel(() => _onLayoutChanged.Get()?.Invoke());
      };
    }

    internal override void InitializeImpl(IDictionary<string, object> parameters) {
      _cascadeInputTransparent = new UIProperty<bool>(
        this,
        parameters,
        nameof(cascadeInputTransparent),
        () => _layout.CascadeInputTransparent,
        v => _layout.CascadeInputTransparent = v);
      _isClippedToBounds = new UIProperty<bool>(
        this,
        parameters,
        nameof(isClippedToBounds),
        () => _layout.IsClippedToBounds,
        v => _layout.IsClippedToBounds = v);
      _padding = new UIProperty<ThicknessProxy>(
        this,
        parameters,
        nameof(padding),
        () => ThicknessProxy.From(_layout.Padding),
        v => {
          AssertionHelper.AssertNotNull(nameof(padding), v);
          _layout.Padding = v.ToThickness();
        });
      // Built without a getter or setter on the layout. The constructor's LayoutChanged handler
      // reads it when the event fires.
      _onLayoutChanged = new UIProperty<System.Action>(
        this,
        parameters,
        nameof(onLayoutChanged));

      base.InitializeImpl(parameters);
    }

    internal override void UpdateScriptToModel() {
      base.UpdateScriptToModel();
      // Children are updated after this proxy, in list order, and a null list is skipped;
      // UpdateModelToUI follows the same order.
      if (_children.Get() != null) {
        foreach (var child in _children.Get()) {
          child.UpdateScriptToModel();
        }
      }
    }

    internal override void UpdateModelToUI() {
      base.UpdateModelToUI();
      if (_children.Get() != null) {
        foreach (var child in _children.Get()) {
          child.UpdateModelToUI();
        }
      }
    }

    protected object PrepareObjectToChildrenList(object value) {
      AssertionHelper.AssertNotNull(nameof(children), value);
      // Anything other than an object array is rejected, including other collection types.
      var arr = value as object[];
      if (arr == null) {
        ExceptionHelper.Throw("'children' must be an array of objects of type View.");
      }
      // The old children lose their parent link before the new list is built, so any view left out
      // of the new array ends up detached.
      if (_children != null && _children.Get() != null) {
        foreach (var v in _children.Get()) {
          v.Parent = null;
        }
      }

      var result = new List<ViewProxy>();
      foreach (var obj in arr) {
        var child = obj as ViewProxy;
        if (child != null) {
          child.Parent = this;
          result.Add(child);
        } else {
          // When this is reached, earlier elements already have this proxy as their parent and the
          // old children are already detached. Duplicates are not filtered, so a view listed twice
          // appears twice.
          ExceptionHelper.Throw("All children must be of type View.");
        }
      }
      return result;
    }
  }
}
