/*
 * Wraps Xamarin.Forms Keyboard objects and exposes a fixed set of keyboards as static constants
 * built through the internal From. Unlike the enum wrappers, equality is identity of the wrapped
 * Keyboard, so two proxies match only when both hold the same Keyboard instance. The private
 * constructor leaves From as the only way to create one.
 */
namespace ExponentialIdle.Js
{
    public partial class KeyboardProxy
    {
        public bool Equals(KeyboardProxy rhs) => ((object)rhs != null) && (((object)this == (object)rhs) || ((object)Keyboard == (object)rhs.Keyboard));
        public static bool operator ==(KeyboardProxy lhs, KeyboardProxy rhs) => ((object)lhs == null) ? ((object)rhs == null) : (lhs.Equals(rhs));
        public static bool operator !=(KeyboardProxy lhs, KeyboardProxy rhs) => !(lhs == rhs);
        public override bool Equals(object rhs) => Equals(rhs as KeyboardProxy);
        /// <summary>
        /// Hashes the Keyboard object that Equals compares.
        /// </summary>
        public override int GetHashCode() => Keyboard.GetHashCode();
    }
}

namespace ExponentialIdle.Js
{
    public partial class KeyboardProxy
    {
        /// <summary>
        /// Each constant reads its Keyboard static property once, at class initialisation, and
        /// keeps that instance.
        /// </summary>
        public static readonly KeyboardProxy PLAIN = From(Xamarin.Forms.Keyboard.Plain);
        public static readonly KeyboardProxy CHAT = From(Xamarin.Forms.Keyboard.Chat);
        public static readonly KeyboardProxy DEFAULT = From(Xamarin.Forms.Keyboard.Default);
        public static readonly KeyboardProxy EMAIL = From(Xamarin.Forms.Keyboard.Email);
        public static readonly KeyboardProxy NUMERIC = From(Xamarin.Forms.Keyboard.Numeric);
        public static readonly KeyboardProxy TELEPHONE = From(Xamarin.Forms.Keyboard.Telephone);
        public static readonly KeyboardProxy TEXT = From(Xamarin.Forms.Keyboard.Text);
        public static readonly KeyboardProxy URL = From(Xamarin.Forms.Keyboard.Url);
    }
}
namespace ExponentialIdle.Js
{
    public partial class KeyboardProxy
    {
        internal Xamarin.Forms.Keyboard Keyboard;

        private KeyboardProxy() { }

        internal static KeyboardProxy From(Xamarin.Forms.Keyboard keyboard) => new KeyboardProxy { Keyboard = keyboard };
    }
}
