/*
 * Lets scripts build, configure, show and hide a popup screen backed by a JavascriptPopup view.
 * InitializeImpl creates each UIProperty wrapper, and the public accessors rely on it having run
 * first. The constructor routes the popup's tick, appearing and disappearing events through
 * SafeCall, so exceptions in them become script errors. show and hide queue navigation work on the
 * main thread. OnTickCompleted copies script values into the model and then, on the main thread,
 * into the UI, for the popup and for its content.
 */
using ExponentialIdle.View;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ExponentialIdle.Js
{
  /// <summary>
  /// Represents a popup screen.
  /// </summary>
  public class PopupProxy : ViewProxy
  {
    // Fields.
    private static Int32 _uniqueIdCounter;
    private JavascriptPopup _contentView;
    /// <summary>
    /// Taken from the static counter, so popups get 0, 1, 2 and so on in creation order; show
    /// passes it to Popup.TryPush.
    /// </summary>
    private Int32 _uniqueId;
    private App _app;
    private UIProperty<String> _title;
    private UIProperty<Boolean> _closeOnBackgroundClicked;
    private UIProperty<Boolean> _closeOnBackButtonClicked;
    private UIProperty<Boolean> _isPeekable;
    private UIProperty<ViewProxy> _content;
    private UIProperty<Action> _onAppearing;
    private UIProperty<Action> _onDisappearing;

    /// <summary>
    /// The title of the popup screen.
    /// </summary>
    public Object title
    {
      get { return _title.Get(); }
      set { _title.Set(value); }
    }

    /// <summary>
    /// Whether the popup screen can be closed by clicking on the background or not.
    /// </summary>
    public Object closeOnBackgroundClicked
    {
      get { return _closeOnBackgroundClicked.Get(); }
      set { _closeOnBackgroundClicked.Set(value); }
    }

    /// <summary>
    /// Whether the popup screen can be closed by pressing the back button or not.
    /// </summary>
    public Object closeOnBackButtonClicked
    {
      get { return _closeOnBackButtonClicked.Get(); }
      set { _closeOnBackButtonClicked.Set(value); }
    }

    /// <summary>
    /// If the app is reopened this popup should reopen or not.
    /// </summary>
    public Object isPeekable
    {
      get { return _isPeekable.Get(); }
      set { _isPeekable.Set(value); }
    }

    /// <summary>
    /// The content of the popup screen.
    /// </summary>
    public Object content
    {
      get { return _content.Get(); }
      set { _content.Set(value); }
    }

    /// <summary>
    /// The action called when the popup is showing.
    /// </summary>
    public Object onAppearing
    {
      get { return _onAppearing.Get(); }
      set { _onAppearing.Set(value); }
    }

    /// <summary>
    /// The action called when the popup is no longer showing.
    /// </summary>
    public Object onDisappearing
    {
      get { return _onDisappearing.Get(); }
      set { _onDisappearing.Set(value); }
    }

    // Constructors.

    internal PopupProxy(App app)
    {
      _app = app;
      _uniqueId = _uniqueIdCounter++;
      _contentView = new JavascriptPopup(app);
      // Each view event goes through SafeCall, so an exception from a script callback is reported
      // to the script context instead of escaping into the view's event code.
      _contentView.EventTickCompleted += () => SafeCall(OnTickCompleted);
      _contentView.EventOnAppearing += () => SafeCall(OnAppearing);
      _contentView.EventOnDisappearing += () => SafeCall(OnDisappearing);

      View = _contentView;
      CanHaveParent = false;
    }

    // Inherited methods.

    internal override void InitializeImpl(IDictionary<String, Object> parameters)
    {
      _title = new UIProperty<String>(
        proxy: this, parameters: parameters, name: "title",
        getter: () => _contentView.Title,
        setter: v => _contentView.Title = v);

      _closeOnBackgroundClicked = new UIProperty<Boolean>(
        proxy: this, parameters: parameters, name: "closeOnBackgroundClicked",
        getter: () => _contentView.CloseWhenBackgroundIsClicked,
        setter: v => _contentView.CloseWhenBackgroundIsClicked = v);

      // The mapping is inverted: closeOnBackButtonClicked = true stores DisableOnBackButtonPressed
      // = false, and the getter flips it back.
      _closeOnBackButtonClicked = new UIProperty<Boolean>(
        proxy: this, parameters: parameters, name: "closeOnBackButtonClicked",
        getter: () => !_contentView.DisableOnBackButtonPressed,
        setter: v => _contentView.DisableOnBackButtonPressed = !v);

      _isPeekable = new UIProperty<Boolean>(
        proxy: this, parameters: parameters, name: "isPeekable",
        getter: () => _contentView.IsPeekable,
        setter: v => _contentView.IsPeekable = v);

      // There is no getter, so the wrapper keeps the last value set. The assertion clears the
      // Parent of the content already held, if any, and makes this popup the new content's parent.
      // The null check on _content is needed because the field is still unassigned while its own
      // constructor processes the initial parameter.
      _content = new UIProperty<ViewProxy>(
        proxy: this, parameters: parameters, name: "content",
        setter: v => _contentView.Content = v.View,
        assertion: v => { if (_content?.Get()?.Parent != null) _content.Get().Parent = null; v.Parent = this; });

      // These have no getter or setter; the stored actions are only read and invoked by
      // OnAppearing and OnDisappearing.
      _onAppearing = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onAppearing");
      _onDisappearing = new UIProperty<Action>(proxy: this, parameters: parameters, name: "onDisappearing");

      base.InitializeImpl(parameters);
    }

    /// <summary>
    /// Pushes the <see cref="PopupProxy"/> into the navigation stack.
    /// </summary>
    /// <exception cref="ExecutionException:Throw"/>
    public void show()
    {
      if (_contentView == null)
        ExceptionHelper.Throw("The popup requires a content to be shown.");

      // While offline progress is being calculated, show returns without doing anything and
      // without an error.
      if (_app.Session.IsCalculatingOfflineProgress)
        return;

      var contentView = _contentView;

      // Syncs script and model values before the push is queued, so the popup first appears with
      // current values.
      OnTickCompleted();

      MainThread.InvokeOrQueue(() =>
      {
        // With 10 or more popups already on the stack, the push is skipped and an error is set on
        // the active custom theory's context, inside _app.Sync.
        if (PopupNavigation.Instance.PopupStack.Count >= 10)
        {
          _app.Sync(() =>
          {
            _app.CustomTheories.ActiveCustomTheory?.Services.Context.SetError("No more than 10 popups are allowed on the stack.");
          });

          return;
        }

        // The push task is not awaited, so show returns before the popup is actually displayed.
        Popup.TryPush(null, contentView, "JavascriptFile", _uniqueId).ConfigureAwait(false);
      });
    }

    /// <summary>
    /// Hides the <see cref="PopupProxy"/>.
    /// </summary>
    /// <exception cref="ExecutionException:Throw"/>
    public void hide()
    {
      if (_contentView == null)
        ExceptionHelper.Throw("Popup requires a content to be hidden.");

      var contentView = _contentView;
      // Pops by the view's Owner, which lets hide close the popup that show pushed.
      MainThread.InvokeOrQueue(() => Popup.PopAsync((INavigation)null, contentView.Owner).ConfigureAwait(false));
    }

    private void OnTickCompleted()
    {
      UpdateScriptToModel();
      // The UI update runs later on the main thread, outside any caller's try block, so its
      // exceptions are caught here and reported to the context.
      MainThread.InvokeOrQueue(() => { try { UpdateModelToUI(); } catch (Exception exc) { Services.Context.SetErrorException(exc); } });
    }

    internal override void UpdateScriptToModel()
    {
      base.UpdateScriptToModel();
      // Passes the update on to the content, so nested views are synced along with the popup.
      _content.Get()?.UpdateScriptToModel();
    }

    internal override void UpdateModelToUI()
    {
      base.UpdateModelToUI();
      _content.Get()?.UpdateModelToUI();
    }

    internal void OnAppearing()
    {
      RegisterForTemporaryModel(() => _onAppearing.Get()?.Invoke());
    }

    internal void OnDisappearing()
    {
      RegisterForTemporaryModel(() => _onDisappearing.Get()?.Invoke());
      // After the script's disappearing callback, a full tick sync runs inside _app.Sync so any
      // changes the callback made are applied.
      _app.Sync(() => OnTickCompleted());
    }

    private void SafeCall(Action action)
    {
      _app.Sync(() =>
      {
        _ = Services.Context.HasError;
      });

      try
      {
        action.Invoke();
      }
      catch (Exception e)
      {
        // The error is reported inside _app.Sync, the same way the context is accessed at the
        // start of SafeCall.
        _app.Sync(() => Services.Context.SetErrorException(e));
      }
    }
  }
}
