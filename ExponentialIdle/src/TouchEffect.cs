/*
 * Defines a Xamarin.Forms routing effect for touch input and the arguments it raises.
 * OnTouchAction hands an element and a TouchActionEventArgs to every TouchAction subscriber. Each
 * view carrying the effect can hold four commands, each with a parameter, as attached properties
 * reached through static Get and Set pairs that take the view. Capture and the long-press settings
 * sit on the effect instance. One pointer count is shared process-wide and read and written only
 * under a lock.
 */
using System;

namespace ExponentialIdle
{
	public class TouchActionEventArgs : EventArgs
	{
		/// <summary>
		/// Every value is fixed here: the setters are private and nothing else writes them, so one
		/// handler cannot change what the next subscriber of the same event sees.
		/// </summary>
		public TouchActionEventArgs(long id, TouchActionType type, Xamarin.Forms.Point location,
										Xamarin.Forms.Point absoluteLocation, bool isInContact)
		{
			Id = id;
			Type = type;
			Location = location;
			AbsoluteLocation = absoluteLocation;
			IsInContact = isInContact;
		}

		public long Id { private set; get; }

		public TouchActionType Type { private set; get; }

		public Xamarin.Forms.Point Location { private set; get; }

		public Xamarin.Forms.Point AbsoluteLocation { private set; get; }

		public bool IsInContact { private set; get; }
	}

	public class TouchEffect : Xamarin.Forms.RoutingEffect
	{
		public event TouchActionEventHandler TouchAction;
		/// <summary>
		/// Property initializers run before the constructor body, so these defaults hold until XAML
		/// or code sets them after creation.
		/// </summary>
		public bool Capture { set; get; } = true;
		public int LongPressTime { get; set; } = 500;
		public int LongPressRepeatTime { get; set; } = 100;

		/// <summary>
		/// Xamarin.Forms resolves this as group name plus effect name, so it must match the
		/// platform effect's registration.
		/// </summary>
		public TouchEffect() : base("ExponentialIdle.TouchEffect")
		{
		}

		public bool LongPressRepeat { get; set; }

		/// <summary>
		/// Shared by all TouchEffect instances and guarded by the lock, since it can be set and
		/// read from different threads.
		/// </summary>
		static int _pointerCount = 0;
		/// <summary>
		/// A private object used only as the lock target, so outside code cannot take the same lock
		/// and block the two methods below.
		/// </summary>
		static Object _pointerCountMutex = new object();
		/// <summary>
		/// Stores the value as given, with no range check, so zero or a negative count reaches
		/// every reader.
		/// </summary>
		public static void SetPointerCount(int count)
		{
			lock (_pointerCountMutex)
			{
				 _pointerCount = count;
			}
		}

        /// <summary>
        /// Copies the field inside the lock and returns the copy after release, so the result is a
        /// snapshot that another thread may change right after.
        /// </summary>
        public static int GetPointerCount()
        {
			int ret = 0;
			lock (_pointerCountMutex)
			{
				ret = _pointerCount;
			}
			return ret;
		}

		/// <summary>
		/// Handlers run synchronously in subscription order on the caller's thread; if one throws,
		/// the later ones are skipped and the exception reaches the caller.
		/// </summary>
		public void OnTouchAction(Xamarin.Forms.Element element, TouchActionEventArgs args)
		{
			// Does nothing when there are no subscribers. The element is passed as the sender.
			TouchAction?.Invoke(element, args);
		}

		/// <summary>
		/// Attached properties default to null. They are stored on the view, not the effect, so
		/// each view carries its own commands.
		/// </summary>
		public static readonly Xamarin.Forms.BindableProperty PressedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("PressedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		/// <summary>
		/// Returns null when no command was set on this view, so callers must test the result
		/// before calling CanExecute or Execute.
		/// </summary>
		public static System.Windows.Input.ICommand GetPressedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(PressedCommandProperty);
		}

		public static void SetPressedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(PressedCommandProperty, value);
		}

		/// <summary>
		/// The parameter is a separate attached property, so it can be set or bound apart from the
		/// command it goes with.
		/// </summary>
		public static readonly Xamarin.Forms.BindableProperty PressedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("PressedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetPressedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(PressedCommandParameterProperty);
		}

		public static void SetPressedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(PressedCommandParameterProperty, value);
		}

		/// <summary>
		/// Same pattern as the pressed pair. For XAML to find an attached property, the name given
		/// to CreateAttached, the field name without Property and the Get/Set suffixes must all
		/// agree.
		/// </summary>
		public static readonly Xamarin.Forms.BindableProperty ReleasedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("ReleasedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetReleasedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(ReleasedCommandProperty);
		}

		public static void SetReleasedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(ReleasedCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty ReleasedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("ReleasedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetReleasedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(ReleasedCommandParameterProperty);
		}

		public static void SetReleasedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(ReleasedCommandParameterProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressReleasedCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressReleasedCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetLongPressReleasedCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(LongPressReleasedCommandProperty);
		}

		public static void SetLongPressReleasedCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(LongPressReleasedCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressReleasedCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressReleasedCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetLongPressReleasedCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(LongPressReleasedCommandParameterProperty);
		}

		public static void SetLongPressReleasedCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(LongPressReleasedCommandParameterProperty, value);
		}
		public static readonly Xamarin.Forms.BindableProperty LongPressCommandProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressCommand", typeof(System.Windows.Input.ICommand), typeof(TouchEffect), (object)null);

		public static System.Windows.Input.ICommand GetLongPressCommand(Xamarin.Forms.BindableObject view)
		{
			return (System.Windows.Input.ICommand)view.GetValue(LongPressCommandProperty);
		}

		public static void SetLongPressCommand(Xamarin.Forms.BindableObject view, System.Windows.Input.ICommand value)
		{
			view.SetValue(LongPressCommandProperty, value);
		}

		public static readonly Xamarin.Forms.BindableProperty LongPressCommandParameterProperty =
			Xamarin.Forms.BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), (object)null);

		public static object GetLongPressCommandParameter(Xamarin.Forms.BindableObject view)
		{
			return view.GetValue(LongPressCommandParameterProperty);
		}

		public static void SetLongPressCommandParameter(Xamarin.Forms.BindableObject view, object value)
		{
			view.SetValue(LongPressCommandParameterProperty, value);
		}
	}
}
