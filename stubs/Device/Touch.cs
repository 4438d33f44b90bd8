// Stand-in for the phone's side of the game's touch effect (a RoutingEffect with OnTouchAction
// and attached Pressed/Released/LongPress/LongPressReleased commands), which no platform here
// implements. It is reached by its member names, so this device needs no game assembly: a press
// sends Pressed, a hold of LongPressTime sends Longpress (again every LongPressRepeatTime while
// LongPressRepeat), a move sends Moved, and a release sends Released, or LongpressReleased after
// a long press. Each touch runs the view's command of that name, and the pointer count follows
// the finger. A finger lands on the middle of the element unless a point in it is given.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace HeadlessDevice
{
    class Touch
    {
        static long _lastId;

        readonly Element _element;
        readonly Effect _effect;
        readonly long _id = ++_lastId;
        bool _isHeld;
        bool _hasLongPressed;
        Point _location;

        Touch(Element element, Effect effect)
        {
            _element = element;
            _effect = effect;
        }

        public static Effect FindEffect(Element element) =>
            element.Effects.FirstOrDefault(e => e.GetType().GetMethod("OnTouchAction") != null);

        /// <summary>
        /// Puts a finger on the element's touch effect; returns null when it has none.
        /// </summary>
        public static Touch Press(Element element, Point? at = null)
        {
            Effect effect = FindEffect(element);
            if (effect == null)
                return null;

            var view = element as VisualElement;
            var touch = new Touch(element, effect) { _isHeld = true, _location = at ?? new Point((view?.Width ?? 0) / 2, (view?.Height ?? 0) / 2) };
            SetPointerCount(effect, 1);
            touch.Send("Pressed", "PressedCommand", true);
            touch.HoldFor(Get(effect, "LongPressTime", 500));
            return touch;
        }

        /// <summary>
        /// Slides the held finger to the point (in the element), in steps.
        /// </summary>
        public void MoveTo(Point to, int steps)
        {
            Point from = _location;
            for (int i = 1; _isHeld && i <= steps; i++)
            {
                _location = new Point(from.X + (to.X - from.X) * i / steps, from.Y + (to.Y - from.Y) * i / steps);
                Send("Moved", null, true);
            }
        }

        public void Release()
        {
            if (!_isHeld)
                return;
            _isHeld = false;
            SetPointerCount(_effect, 0);
            if (_hasLongPressed)
                Send("LongpressReleased", "LongPressReleasedCommand", false);
            else
                Send("Released", "ReleasedCommand", false);
        }

        void HoldFor(int milliseconds)
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(milliseconds), () =>
            {
                if (!_isHeld)
                    return false;
                _hasLongPressed = true;
                Send("Longpress", "LongPressCommand", true);
                if (Get(_effect, "LongPressRepeat", false))
                    HoldFor(Get(_effect, "LongPressRepeatTime", 100));
                return false;
            });
        }

        void Send(string type, string command, bool isInContact)
        {
            MethodInfo onTouchAction = _effect.GetType().GetMethod("OnTouchAction");
            ConstructorInfo create = onTouchAction.GetParameters()[1].ParameterType.GetConstructors()[0];
            Type typeEnum = create.GetParameters()[1].ParameterType;
            Point location = _location;
            var args = create.Invoke(new object[]
            {
                _id, Enum.Parse(typeEnum, type), location, location.Offset(AbsoluteX(_element), AbsoluteY(_element)), isInContact
            });
            onTouchAction.Invoke(_effect, new object[] { _element, args });

            if (command == null)
                return;
            var commandProperty = StaticField<BindableProperty>(command + "Property");
            var parameterProperty = StaticField<BindableProperty>(command + "ParameterProperty");
            if (commandProperty != null && _element.GetValue(commandProperty) is ICommand action)
            {
                object parameter = parameterProperty != null ? _element.GetValue(parameterProperty) : null;
                if (action.CanExecute(parameter))
                    action.Execute(parameter);
            }
        }

        T StaticField<T>(string name) where T : class =>
            _effect.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as T;

        static void SetPointerCount(Effect effect, int count) =>
            effect.GetType().GetMethod("SetPointerCount", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, new object[] { count });

        static T Get<T>(Effect effect, string property, T otherwise) =>
            effect.GetType().GetProperty(property)?.GetValue(effect) is T value ? value : otherwise;

        static double AbsoluteX(Element element) =>
            element is VisualElement v ? v.X + v.TranslationX + AbsoluteX(v.Parent) : 0;

        static double AbsoluteY(Element element) =>
            element is VisualElement v ? v.Y + v.TranslationY + AbsoluteY(v.Parent) : 0;
    }
}
