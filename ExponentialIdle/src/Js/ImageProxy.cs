/*
 * Wraps a TintedImage view for scripts with aspect, source and useTint properties, each backed by
 * a UIProperty created in InitializeImpl from the script's parameters.
 */
namespace ExponentialIdle.Js
{
  /// <summary>
  /// An image proxy class for Js.
  /// </summary>
  public class ImageProxy : ViewProxy
  {
    private ExponentialIdle.View.TintedImage _image = new ExponentialIdle.View.TintedImage();
    
    private UIProperty<AspectProxy> _aspect;
    private UIProperty<ImageSourceInstanceProxy> _source;
    private UIProperty<bool> _useTint;

    
    public object aspect
    {
      get
      {
        return _aspect.Get();
      }
      
      set
      {
        _aspect.Set(value);
      }
    }
    
    public object source
    {
      get
      {
        return _source.Get();
      }
      set
      {
        _source.Set(value);
      }
    }
    
    public object useTint
    {
      get
      {
        return _useTint.Get();
      }
      set
      {
        _useTint.Set(value);
      }
    }


    internal ImageProxy()
    {
      View = _image;
    }


    internal override void InitializeImpl(System.Collections.Generic.IDictionary<string, object> parameters)
    {
      _aspect = new UIProperty<AspectProxy>(this, parameters, nameof(aspect),
        () => AspectProxy.From(_image.Aspect),
        (v) => _image.Aspect = v.Aspect
      );

      // A source carries its own tint flag. Setting it writes both Source and UseTint, so it
      // overrides any earlier useTint, and the getter rebuilds the proxy from both native values.
      _source = new UIProperty<ImageSourceInstanceProxy>(this, parameters, nameof(source),
        () => ImageSourceProxy.From(_image.Source, _image.UseTint),
        (v) =>
        {
          _image.Source = v.ImageSource;
          _image.UseTint = v.UseTint;
        }
      );

      // Writes only UseTint and leaves Source untouched.
      _useTint = new UIProperty<bool>(this, parameters, nameof(useTint),
        () => _image.UseTint,
        (v) => _image.UseTint = v
      );

      
      base.InitializeImpl(parameters);
    }
  }
}
