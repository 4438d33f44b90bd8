// Constants
namespace ExponentialIdle.Js
{
    public partial class ColorProxy
    {
        /// <summary>
        /// Literal colors: ColorName stays null, so SetBinding writes these values straight into
        /// the property.
        /// </summary>
        public static readonly ColorProxy DEFAULT = new ColorProxy(Xamarin.Forms.Color.Default);
        public static readonly ColorProxy TRANSPARENT = new ColorProxy(Xamarin.Forms.Color.Transparent);

        /// <summary>
        /// Named colors: only ColorName is set and Color keeps its Black default, so SetBinding
        /// links the view to the resource of that name instead of a fixed value.
        /// </summary>
        public static readonly ColorProxy DARK_BACKGROUND = new ColorProxy("ColorDarkBackground", false);
        public static readonly ColorProxy MEDIUM_BACKGROUND = new ColorProxy("ColorMediumBackground", false);
        public static readonly ColorProxy LIGHT_BACKGROUND = new ColorProxy("ColorLightBackground", false);
        public static readonly ColorProxy BORDER = new ColorProxy("ColorBorder", false);
        public static readonly ColorProxy TEXT = new ColorProxy("ColorText", false);
        public static readonly ColorProxy TEXT_MEDIUM = new ColorProxy("ColorTextLight", false);
        public static readonly ColorProxy TEXT_DARK = new ColorProxy("ColorTextDark", false);

        public static readonly ColorProxy DEACTIVATED_UPGRADE = new ColorProxy("ColorDeactivatedBuyable", false);

        public static readonly ColorProxy MINIGAME_TILE_DARK = new ColorProxy("ColorTorusTileDark", false);
        public static readonly ColorProxy MINIGAME_TILE_LIGHT = new ColorProxy("ColorTorusTileLight", false);
        public static readonly ColorProxy MINIGAME_TILE_BORDER = new ColorProxy("ColorBorderTile", false);

        public static readonly ColorProxy SELECTION_DESELECTED = new ColorProxy("ColorSelectionDeselected", false);
        public static readonly ColorProxy SELECTION_SELECTED = new ColorProxy("ColorSelectionSelected", false);

        public static readonly ColorProxy SWITCH_BACKGROUND = new ColorProxy("ColorSwitchBackground", false);
        public static readonly ColorProxy ACHIEVEMENT_CATEGORY = new ColorProxy("ColorAchievementCategory", false);
    }
}

// Static methods
namespace ExponentialIdle.Js
{
    public partial class ColorProxy
    {
        /// <summary>
        /// Alpha is fixed at 1, so fromRgb(0.2, 0.4, 0.6) equals fromRgba(0.2, 0.4, 0.6, 1); the
        /// constructor checks each component.
        /// </summary>
        public static ColorProxy fromRgb(double r, double g, double b) => new ColorProxy(r, g, b, 1);
        public static ColorProxy fromRgba(double r, double g, double b, double a) => new ColorProxy(r, g, b, a);
        /// <summary>
        /// Uses the string constructor with isHex true, so the text is parsed into Color and
        /// ColorName stays null.
        /// </summary>
        public static ColorProxy fromHex(string hex) => new ColorProxy(hex, true);
    }
}

// Support for equality
namespace ExponentialIdle.Js
{
    public partial class ColorProxy
    {
        /// <summary>
        /// Both Color and ColorName must match. Named proxies all carry Black in Color, so for them
        /// the name decides, and a proxy with a name never equals one without.
        /// </summary>
        public bool Equals(ColorProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || (Color == rhs.Color && (ColorName == rhs.ColorName)));
        public static bool operator ==(ColorProxy lhs, ColorProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(ColorProxy lhs, ColorProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as ColorProxy);
        /// <summary>
        /// Hashes the same pair Equals compares, as a tuple, which also accepts a null ColorName.
        /// </summary>
        public override int GetHashCode() => (Color, ColorName).GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class ColorProxy
    {
        internal Xamarin.Forms.Color Color { get; set; } = Xamarin.Forms.Color.Black;
        /// <summary>
        /// Null marks a literal color; otherwise this is the resource key SetBinding uses.
        /// </summary>
        internal string ColorName;

        internal static ColorProxy From(Xamarin.Forms.Color c) => new ColorProxy(c);

        /// <summary>
        /// Applies this color to a bindable property of the view, choosing between a fixed value
        /// and a dynamic resource reference.
        /// </summary>
        internal void SetBinding(Xamarin.Forms.View view, Xamarin.Forms.BindableProperty property)
        {
            if (ColorName == null)
            {
                view.SetValue(property, Color);
            }
            else
            {
                // A dynamic resource keeps the property tied to the key, so replacing that
                // resource later updates the view without another SetBinding call.
                view.SetDynamicResource(property, ColorName);
            }
        }
    }
}

// Private constructors
namespace ExponentialIdle.Js
{
    public partial class ColorProxy
    {
        private ColorProxy() { }

        private ColorProxy(Xamarin.Forms.Color color)
        {
            Color = color;
        }

        private ColorProxy(double r, double g, double b, double a)
        {
            // Each component, alpha included, must lie in 0..1, the range the Xamarin.Forms Color
            // constructor takes for doubles.
            AssertionHelper.AssertRange(r, 0, 1);
            AssertionHelper.AssertRange(g, 0, 1);
            AssertionHelper.AssertRange(b, 0, 1);
            AssertionHelper.AssertRange(a, 0, 1);
            Color = new Xamarin.Forms.Color(r, g, b, a);
        }

        /// <summary>
        /// The flag chooses between parsing a hex string into Color and storing the text as a
        /// resource name.
        /// </summary>
        private ColorProxy(string color, bool isHex)
        {
            if (isHex)
            {
                Color = Xamarin.Forms.Color.FromHex(color);
            }
            else
            {
                ColorName = color;
            }
        }
    }
}
