/*
 * Lets scripts read and change game options through wrapper types and booleans. Every setter first
 * checks whether actions are allowed. The theme, graph quality and accelerator setters then reject
 * null before copying the wrapped value into the options. The sound and music setters also update
 * the running sound service, not just the stored option.
 */
namespace ExponentialIdle.Js;

public class SettingsProxy
{
    private Options _options;
    private bool _areActionsAllowed;

    internal SettingsProxy(Options options, bool areActionsAllowed)
    {
        _options = options;
        _areActionsAllowed = areActionsAllowed;
    }

    public ThemeProxy theme
    {
        // Each read builds a new ThemeProxy, so comparisons against the ThemeProxy constants rely
        // on their value equality rather than identity.
        get => ThemeProxy.From(_options.Theme);
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertNotNull(nameof(theme), value);
            _options.Theme = value.Theme;
        }
    }

    public GraphQualityProxy graphQuality
    {
        get => GraphQualityProxy.From(_options.GraphQuality);
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertNotNull(nameof(graphQuality), value);
            _options.GraphQuality = value.Quality;
        }
    }
    
    public AcceleratorPositionProxy acceleratorPosition
    {
        get => AcceleratorPositionProxy.From(_options.AccelerationButtonPlacement);
        set
        {
            AssertActionsAllowed();
            AssertionHelper.AssertNotNull("accelerationPosition", value);
            _options.AccelerationButtonPlacement = value.Position;
        }
    }

    public bool isOfflineProgressEnabled
    {
        // Any mode other than Enabled reads as false; writing maps true to Enabled and false to
        // Disabled.
        get => _options.OfflineProgressMode == Options.OfflineProgressModes.Enabled;
        set
        {
            AssertActionsAllowed();
            _options.OfflineProgressMode = value ?
                Options.OfflineProgressModes.Enabled :
                Options.OfflineProgressModes.Disabled;
        }
    }

    public bool isSoundOn
    {
        get => _options.IsSoundEnabled;
        set
        {
            AssertActionsAllowed();
            _options.IsSoundEnabled = value;
            AppServices.Instance.Sound.IsSoundEnabled = value;
        }
    }

    public bool isMusicOn
    {
        get => _options.IsMusicEnabled;
        set
        {
            AssertActionsAllowed();
            _options.IsMusicEnabled = value;
            AppServices.Instance.Sound.IsMusicEnabled = value;
        }
    }

    private void AssertActionsAllowed()
    {
        // _areActionsAllowed is fixed at construction, so a proxy created without actions rejects
        // every setter call.
        if (!_areActionsAllowed)
            ExceptionHelper.ThrowErrorActionNotAllowed();
    }
}
