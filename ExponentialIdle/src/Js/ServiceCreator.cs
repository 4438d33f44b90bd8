/*
 * Builds the set of services a script runs against: a new Context, a Services object tied to the
 * app's story and achievements, and the game and image source proxies. Create then binds global
 * names in the context. Most are type references through which scripts reach static members such
 * as GraphQuality.LOW; the rest are instances for the game, UI, profilers, localization, math
 * expression factory and image source. Finally it wires the Services delegates that carry buy,
 * refund and minigame requests back to the app, with isOfficial deciding whether minigame stars
 * are granted.
 */
using System;
using Jint.Native;
using Xamarin.Forms;

namespace ExponentialIdle.Js;

public class ServiceCreator
{
    private App _app;
    
    public ServiceCreator(App app)
    {
        _app = app;
    }

    /// <summary>
    /// Lets a script demand a minimum app version, written as '1.4.' followed by exactly two
    /// digits, for example '1.4.28'. The length check of six and the two single-digit parses
    /// enforce that shape.
    /// </summary>
    private void RequiresGameVersion(string version)
    {
        AssertionHelper.AssertNotNull(nameof(version), version);

        if (version.Length != 6 ||
            !version.StartsWith("1.4.") ||
            !int.TryParse(version[4].ToString(), out _) ||
            !int.TryParse(version[5].ToString(), out _))
        {
            ExceptionHelper.Throw("'version' must follow the format '1.4.XX', e.g., '1.4.28'.");
        }

        // The required version string is compared with the app's version string, and the call
        // throws if the required one sorts after it.
        if (version.CompareTo(AppVersion.VersionString) > 0)
            ExceptionHelper.Throw($"The game version must be at least '{version}'. Please update your app.");
    }

    /// <summary>
    /// isOfficial controls star rewards from minigames; canPerformGameActions is passed on to the
    /// game proxy.
    /// </summary>
    public Services Create(bool isOfficial, bool canPerformGameActions)
    {
        var context = new Context();
        var services = new Services(context, _app.Story, _app.Achievements);

        // GameProxy is assigned before the context exposes it as game, and Services.Unsubscribe
        // needs it to be non-null.
        services.GameProxy = new GameProxy(_app, services, canPerformGameActions);
        services.ImageSourceProxy = new ImageSourceProxy();

        // The boolean result of TryParse is ignored, so a failed parse wraps whatever TryParse
        // left in result.
        context.SetValue("parseBigNumber", (Func<string, BigNumberProxy>) (text =>
        {
            BigNumber.TryParse(text, out BigNumber result);
            return new BigNumberProxy(result);
        }));

        context.SetValue("BigNumber", context.CreateTypeReference(typeof(BigNumberProxy)));
        context.SetValue("Rounding", context.CreateTypeReference(typeof(BigNumberRoundingRuleProxy)));
        context.SetValue("AutoResetMode", context.CreateTypeReference(typeof(AutoResetModesProxy)));
        context.SetValue("Vector3", context.CreateTypeReference(typeof(Vector3Proxy)));
        context.SetValue("QuaternaryEntry", context.CreateTypeReference(typeof(QuaternaryEntryProxy)));
        context.SetValue("Utils", context.CreateTypeReference(typeof(TheoryUtilsProxy)));
        context.SetValue("FreeCost", context.CreateTypeReference(typeof(FreeCostProxy)));
        context.SetValue("ConstantCost", context.CreateTypeReference(typeof(ConstantCostProxy)));
        context.SetValue("LinearCost", context.CreateTypeReference(typeof(LinearCostProxy)));
        context.SetValue("FirstFreeCost", context.CreateTypeReference(typeof(FirstFreeCostProxy)));
        context.SetValue("ExponentialCost", context.CreateTypeReference(typeof(ExponentialCostProxy)));
        context.SetValue("StepwiseCost", context.CreateTypeReference(typeof(StepwiseCostProxy)));
        context.SetValue("CompositeCost", context.CreateTypeReference(typeof(CompositeCostProxy)));
        context.SetValue("CustomCost", context.CreateTypeReference(typeof(CustomCostProxy)));
        // Each parse or deserialize call gets a new expression context created for a full reset.
        context.SetValue("MathExpression", new MathExpressionFactoryProxy(() => _app.CreateExpressionContext(ResetType.FullReset)));
        context.SetValue("Permissions", context.CreateTypeReference(typeof(PermissionsProxy)));
        context.SetValue("Sound", context.CreateTypeReference(typeof(SoundProxy)));
        context.SetValue("Theme", context.CreateTypeReference(typeof(ThemeProxy)));
        context.SetValue("GraphQuality", context.CreateTypeReference(typeof(GraphQualityProxy)));
        context.SetValue("AcceleratorPosition", context.CreateTypeReference(typeof(AcceleratorPositionProxy)));
        context.SetValue("Aspect", context.CreateTypeReference(typeof(AspectProxy)));
        context.SetValue("ClearButtonVisibility", context.CreateTypeReference(typeof(ClearButtonVisibilityProxy)));
        context.SetValue("Color", context.CreateTypeReference(typeof(ColorProxy)));
        context.SetValue("CornerRadius", context.CreateTypeReference(typeof(CornerRadiusProxy)));
        context.SetValue("Easing", context.CreateTypeReference(typeof(EasingProxy)));
        context.SetValue("FontAttributes", context.CreateTypeReference(typeof(FontAttributesProxy)));
        context.SetValue("FontFamily", context.CreateTypeReference(typeof(FontFamilyProxy)));
        // The same ImageSource instance is stored on services and exposed to scripts.
        context.SetValue("ImageSource", services.ImageSourceProxy);
        context.SetValue("Keyboard", context.CreateTypeReference(typeof(KeyboardProxy)));
        context.SetValue("LayoutOptions", context.CreateTypeReference(typeof(LayoutOptionsProxy)));
        context.SetValue("LineBreakMode", context.CreateTypeReference(typeof(LineBreakModeProxy)));
        context.SetValue("ReturnType", context.CreateTypeReference(typeof(ReturnTypeProxy)));
        context.SetValue("ScrollBarVisibility", context.CreateTypeReference(typeof(ScrollBarVisibilityProxy)));
        context.SetValue("ScrollOrientation", context.CreateTypeReference(typeof(ScrollOrientationProxy)));
        context.SetValue("StackOrientation", context.CreateTypeReference(typeof(StackOrientationProxy)));
        context.SetValue("TextAlignment", context.CreateTypeReference(typeof(TextAlignmentProxy)));
        context.SetValue("TextDecorations", context.CreateTypeReference(typeof(TextDecorationsProxy)));
        context.SetValue("Thickness", context.CreateTypeReference(typeof(ThicknessProxy)));
        context.SetValue("TouchType", context.CreateTypeReference(typeof(TouchTypeProxy)));
        context.SetValue("Localization", new LocalizationProxy(new TheoryLocalization()));
        context.SetValue("game", services.GameProxy);
        context.SetValue("ui", new UIProxy(services, _app));
        context.SetValue("profilers", new ProfilersProxy(services));
        context.SetValue("requiresGameVersion", (Action<string>) RequiresGameVersion);

        // A negative amount means buy as many as possible; for example, -1 becomes the buyer's max
        // buyable amount. Unavailable buyables are ignored.
        services.BuyRequested = (b, c) =>
        {
            if (!b.IsAvailable)
                return;

            _app.Buyer.Buy(b, c >= 0 ? c : _app.Buyer.GetMaxBuyableAmount(b));
        };

        // A negative amount refunds every bought level; unavailable buyables are ignored.
        services.RefundRequested = (b, c) =>
        {
            if (!b.IsAvailable)
                return;

            _app.Buyer.Refund(b, c >= 0 ? c : b.BoughtLevel);
        };

        services.GetMinigameReward = b =>
        {
            // The probability is derived from the maximum base dt times the time delta
            // multipliers, then passed with the base reward to Minigame.GetRewardFromBase.
            var effectiveProbability = _app.Stars.GetEffectiveProbability(1, (_app.Statistics.MaxBaseDt * _app.Time.DeltaMultipliers).ToDouble());
            return Minigame.GetRewardFromBase(b, effectiveProbability);
        };

        services.AddMinigameReward = r =>
        {
            // The number of awarded stars is a function of the current state of the game.
            // For that reason, we cannot allow
            // theory authors to manually increase the balance of stars, since they
            // could potentially teleport the game to a state that should not be possible
            // to reach in the legitimate case.
            if (isOfficial)
                _app.Stars.MinigameAmount += BigNumber.From(r);
            else
                context.Log($"If the theory was official, the player would have been awarded {r} stars.");
        };

        // ResetTheoryRequested is left unset here, so Services.ResetTheory returns false unless
        // another caller assigns it.
        return services;
    }
}
