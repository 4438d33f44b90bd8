// Support for equality
namespace ExponentialIdle.Js
{
    public partial class ImageSourceInstanceProxy
    {
        /// <summary>
        /// Equal only when both wrap the very same ImageSource object. UseTint takes no part, so
        /// two wrappers of one source with different tint flags compare equal.
        /// </summary>
        public bool Equals(ImageSourceInstanceProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || ((object)ImageSource == (object)rhs.ImageSource));
        public static bool operator ==(ImageSourceInstanceProxy lhs, ImageSourceInstanceProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(ImageSourceInstanceProxy lhs, ImageSourceInstanceProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as ImageSourceInstanceProxy);
        /// <summary>
        /// Hashes the ImageSource object, matching the identity check in Equals.
        /// </summary>
        public override int GetHashCode() => ImageSource.GetHashCode();
    }
}

// Internals
namespace ExponentialIdle.Js
{
    public partial class ImageSourceInstanceProxy
    {
        internal Xamarin.Forms.ImageSource ImageSource;
        /// <summary>
        /// True for file images and false for URI images, as FromFile and fromUri set it.
        /// </summary>
        internal bool UseTint;

        /// <summary>
        /// Internal, so only code in this assembly creates wrappers, through ImageSourceProxy.From.
        /// </summary>
        internal ImageSourceInstanceProxy() { }
    }
}
namespace ExponentialIdle.Js
{
    public partial class ImageSourceProxy
    {
        /// <summary>
        /// fromUri copies this value into each URI image's CachingEnabled when it runs; changing it
        /// later leaves images already returned unchanged.
        /// </summary>
        internal bool UseCache { get; set; } = true;
        /// <summary>
        /// Whitelist that fromUri checks by exact string match; an empty set rejects every URI. The
        /// setter is private, but the set itself can still be added to.
        /// </summary>
        internal System.Collections.Generic.HashSet<string> AllowedUris { get; private set; } = new System.Collections.Generic.HashSet<string>();

        internal ImageSourceProxy() { }

        /// <summary>
        /// Single construction point for wrappers, pairing a source with its tint flag.
        /// </summary>
        internal static ImageSourceInstanceProxy From(Xamarin.Forms.ImageSource imageSource, bool useTint)
        {
            return new ImageSourceInstanceProxy { ImageSource = imageSource, UseTint = useTint };
        }

        /// <summary>
        /// File images are tinted, and the name goes to ImageSource.FromFile unchanged.
        /// </summary>
        internal static ImageSourceInstanceProxy FromFile(string filename)
        {
            return From(Xamarin.Forms.ImageSource.FromFile(filename), true);
        }

        /// <summary>
        /// Checks run in order: null, then the whitelist, then absolute-URI parsing. A well-formed
        /// URI that is not listed is rejected before it is parsed.
        /// </summary>
        public ImageSourceInstanceProxy fromUri(string uriString)
        {
            AssertionHelper.AssertNotNull("uri", uriString);
            // Membership is case-sensitive, since this HashSet<string> uses the default string
            // comparer.
            if (!AllowedUris.Contains(uriString))
            {
                ExceptionHelper.Throw("The provided URI is not allowed. Make sure you only provide a single string literal to direct call to ImageSource.fromUri.");
            }
            if (System.Uri.TryCreate(uriString, System.UriKind.Absolute, out System.Uri uri))
            {
                // ImageSource.FromUri yields a UriImageSource, and the cast gives access to
                // CachingEnabled.
                Xamarin.Forms.UriImageSource imageSource = Xamarin.Forms.ImageSource.FromUri(uri) as Xamarin.Forms.UriImageSource;
                imageSource.CachingEnabled = UseCache;
                // URI images are not tinted.
                return From(imageSource, false);
            }
            ExceptionHelper.Throw("The URI is malformed.");
            // Gives the method a final statement after the helper call, since the compiler needs
            // every path to return or throw.
            throw new System.Exception();
        }
    }
}

// Constants
namespace ExponentialIdle.Js
{
    public partial class ImageSourceProxy
    {
        /// <summary>
        /// Each constant is built once at class initialisation as a tinted file image, so repeated
        /// reads return the same wrapper and compare equal.
        /// </summary>
        public static readonly ImageSourceInstanceProxy ADD = FromFile("add.png");
        public static readonly ImageSourceInstanceProxy ACCELERATE = FromFile("accelerate.png");
        public static readonly ImageSourceInstanceProxy ACHIEVEMENTS = FromFile("achievements.png");
        public static readonly ImageSourceInstanceProxy ARROW_120 = FromFile("arrow_120.png");
        public static readonly ImageSourceInstanceProxy ARROW_90 = FromFile("arrow_90.png");
        public static readonly ImageSourceInstanceProxy BOOK = FromFile("book.png");
        public static readonly ImageSourceInstanceProxy CHANGE = FromFile("change.png");
        public static readonly ImageSourceInstanceProxy CHECKLIST = FromFile("checklist.png");
        public static readonly ImageSourceInstanceProxy CLOSE = FromFile("close.png");
        public static readonly ImageSourceInstanceProxy COPY = FromFile("copy.png");
        public static readonly ImageSourceInstanceProxy ELLIPSIS = FromFile("ellipsis.png");
        public static readonly ImageSourceInstanceProxy EYE = FromFile("eye.png");
        public static readonly ImageSourceInstanceProxy FAST_FORWARD = FromFile("fastforward.png");
        public static readonly ImageSourceInstanceProxy FUNCTION = FromFile("function.png");
        public static readonly ImageSourceInstanceProxy INFO = FromFile("info.png");
        public static readonly ImageSourceInstanceProxy LANGUAGE = FromFile("language.png");
        public static readonly ImageSourceInstanceProxy LOCK = FromFile("lock.png");
        public static readonly ImageSourceInstanceProxy MINUS = FromFile("minus.png");
        public static readonly ImageSourceInstanceProxy PLUS = FromFile("plus.png");
        public static readonly ImageSourceInstanceProxy PRESTIGE = FromFile("prestige.png");
        public static readonly ImageSourceInstanceProxy PUBLISH = FromFile("publish.png");
        public static readonly ImageSourceInstanceProxy REFUND = FromFile("refund.png");
        public static readonly ImageSourceInstanceProxy RESET = FromFile("reset.png");
        public static readonly ImageSourceInstanceProxy REWARDS = FromFile("rewards.png");
        public static readonly ImageSourceInstanceProxy SECRET = FromFile("secret.png");
        public static readonly ImageSourceInstanceProxy SETTINGS = FromFile("settings.png");
        public static readonly ImageSourceInstanceProxy STAR_EMPTY = FromFile("star_empty.png");
        public static readonly ImageSourceInstanceProxy STAR_FULL = FromFile("star_full.png");
        public static readonly ImageSourceInstanceProxy STUDENTS = FromFile("students.png");
        public static readonly ImageSourceInstanceProxy ENTRY = FromFile("textfield.png");
        public static readonly ImageSourceInstanceProxy THEORY = FromFile("theory.png");
        public static readonly ImageSourceInstanceProxy UP_DOWN_ARROWS = FromFile("updownarrows.png");
        public static readonly ImageSourceInstanceProxy UPGRADES = FromFile("upgrades.png");
        public static readonly ImageSourceInstanceProxy WARNING = FromFile("warning.png");
    }
}
