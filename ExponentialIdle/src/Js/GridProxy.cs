/*
 * Wraps a Xamarin.Forms Grid for scripts. Row and column definitions arrive as arrays of numbers
 * and strings. PrepareObjectToDefinitionList normalizes them into lists of doubles, encoding Auto
 * and Star as sentinel values and weighted stars as negative numbers; the setters then decode
 * those lists back into GridLength values. Children are placed at each child's column and row, and
 * spacing is scaled by UIScale.
 */
namespace ExponentialIdle.Js
{
  /// <summary>
  /// A grid proxy class for Js.
  /// </summary>
  public class GridProxy : LayoutProxy
  {
    private Xamarin.Forms.Grid _grid;
    
    /// <summary>
    /// Sentinels produced by PrepareObjectToDefinitionList for 'auto' and '*' and matched again in
    /// the definition setters; weighted stars are stored as negatives instead.
    /// </summary>
    private const double _auto = 999998;
    private const double _star = 999999;
    
    private UIProperty<System.Collections.Generic.List<double>> _columnDefinitions;
    private UIProperty<double> _columnSpacing;
    private UIProperty<System.Collections.Generic.List<double>> _rowDefinitions;
    private UIProperty<double> _rowSpacing;

    public object columnDefinitions
    {
      get
      {
        // Returns a read-only wrapper, so a script cannot change the stored list without going
        // through the setter.
        return _columnDefinitions.Get().AsReadOnly();
      }
      set
      {
        _columnDefinitions.Set(value);
      }
    }
    
    public object columnSpacing
    {
      get
      {
        return _columnSpacing.Get();
      }
      
      set
      {
        _columnSpacing.Set(value);
      }
    }
    
    public object rowDefinitions
    {
      get
      {
        return _rowDefinitions.Get().AsReadOnly();
      }
      set
      {
        _rowDefinitions.Set(value);
      }
    }
    
    public object rowSpacing
    {
      get
      {
        return _rowSpacing.Get();
      }
      
      set
      {
        _rowSpacing.Set(value);
      }
    }


    internal GridProxy() : base(new Xamarin.Forms.Grid())
    {
      _grid = _layout as Xamarin.Forms.Grid;
      View = _grid;
    }


    internal override void InitializeImpl(System.Collections.Generic.IDictionary<string, object> parameters)
    {
      _children = new UIProperty<System.Collections.Generic.List<ViewProxy>>(this, parameters, nameof(children), null,
        (v) =>
        {
          // Rebuilds the grid from scratch on each write: all native children are removed, then
          // each child's view is added at its column and row, cast to int.
          _grid.Children.Clear();
          foreach (ViewProxy child in v)
            _grid.Children.Add(child.View, (int)child.column, (int)child.row);
      
        }, (v) => PrepareObjectToChildrenList(v), null);
      
      _columnDefinitions = new UIProperty<System.Collections.Generic.List<double>>(this, parameters, nameof(columnDefinitions), null,
        (v) =>
        {
          // Decoding rules: the Auto sentinel gives Auto, the Star sentinel gives one star, a
          // negative value -n gives an n-weighted star, and any other value is an absolute size.
          // For example, 999998, 100 and -2 yield Auto, 100 and 2*.
          _grid.ColumnDefinitions.Clear();
          foreach (double definition in v)
          {
            if (definition == _auto)
              _grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = Xamarin.Forms.GridLength.Auto });
            else if (definition == _star)
              _grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = Xamarin.Forms.GridLength.Star });
            else if (definition < 0)
              _grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = new Xamarin.Forms.GridLength(-definition, Xamarin.Forms.GridUnitType.Star) });
            else
              _grid.ColumnDefinitions.Add(new Xamarin.Forms.ColumnDefinition { Width = (Xamarin.Forms.GridLength)definition });
          }
      
        }, (v) => PrepareObjectToDefinitionList(nameof(columnDefinitions), v), null);
      
      // Spacing is stored natively as the value times UIScale and read back divided by it;
      // negative values fail the check.
      _columnSpacing = new UIProperty<double>(this, parameters, nameof(columnSpacing),
        () => _grid.ColumnSpacing / UIScale,
        (v) => _grid.ColumnSpacing = v * UIScale,
        null, (v) => AssertionHelper.AssertGE(v, 0)
      );
      
      _rowDefinitions = new UIProperty<System.Collections.Generic.List<double>>(this, parameters, nameof(rowDefinitions), null,
        (v) =>
        {
          _grid.RowDefinitions.Clear();
          foreach (double definition in v)
          {
            if (definition == _auto)
              _grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Auto });
            else if (definition == _star)
              _grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = Xamarin.Forms.GridLength.Star });
            else if (definition < 0)
              _grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = new Xamarin.Forms.GridLength(-definition, Xamarin.Forms.GridUnitType.Star) });
            else
              _grid.RowDefinitions.Add(new Xamarin.Forms.RowDefinition { Height = (Xamarin.Forms.GridLength)definition });
          }
      
        }, (v) => PrepareObjectToDefinitionList(nameof(rowDefinitions), v), null);
      
      _rowSpacing = new UIProperty<double>(this, parameters, nameof(rowSpacing),
        () => _grid.RowSpacing / UIScale,
        (v) => _grid.RowSpacing = v * UIScale,
        null, (v) => AssertionHelper.AssertGE(v, 0)
      );

      base.InitializeImpl(parameters);
    }

    
    /// <summary>
    /// Normalizes a script array into doubles. Numbers must be non-negative and pass through
    /// unchanged; 'auto' in any letter case and '*' become the sentinels; strings such as '3*'
    /// become -3. For example, [40, 'Auto', '*', '2*'] gives 40, 999998, 999999 and -2.
    /// </summary>
    protected object PrepareObjectToDefinitionList(string name, object value)
    {
      AssertionHelper.AssertNotNull(name, value);
      
      // Anything other than an object array, such as a single number, is rejected.
      object[] objects = value as object[];
      if (!(value is object[]))
        ExceptionHelper.Throw($"'{name}' must be an array of numbers and/or strings.");
                
      
      var list = new System.Collections.Generic.List<double>();
      foreach (object item in objects)
      {
        if (item is double)
        {
          var number = (double)item;
          AssertionHelper.AssertGE(number, 0);
          list.Add(number);
        }
        else if (item is string)
        {
          var str = (string)item;
          if (str.ToLower() == "auto")
            list.Add(_auto);
          else if (str == "*")
            list.Add(_star);
          else
          {
            // Splits off the leading digits: for '12*', valueStr is '12' and str is '*'. A bare
            // number string such as '12' is accepted as 12. A string with no leading digits, such
            // as '*2', fails the parse, and one with trailing text, such as '12px', fails the
            // suffix check.
            var valueStr = "";
            while (str.Length > 0 && char.IsNumber(str[0]))
            {
              valueStr += str[0];
              str = str.Substring(1);
            }
            
            int number;
            if (!int.TryParse(valueStr, out number) || (str != "*" && str.Length > 0))
              ExceptionHelper.Throw($"Invalid definition: '{valueStr}{str}'.");

            AssertionHelper.AssertGE(number, 0);
            // Negating marks a weighted star for the setters; the AssertGE above ensures the
            // weight itself is non-negative.
            if (str == "*")
              number = -number;
            list.Add(number);
          }
        }
        else
          ExceptionHelper.Throw($"All children must be of type Number.");
      }
      
      return list;
    }
  }
}
