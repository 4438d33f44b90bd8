/*
 * Shows a toggle whose state is read through a getter delegate and written through a setter
 * delegate. Init must run before Connect, which hooks Update to each completed tick until
 * Disconnect. Update sets the bound state on the main thread, and a released touch flips that
 * state and hands it to the setter on the game thread.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ExponentialIdle.Controller;

namespace ExponentialIdle.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AutoBuyerToggle : ContentView
	{
		private App _app;
		private string _name;

		private AutoBuyerToggleContext _context = new AutoBuyerToggleContext();
	    private Func<bool> _getValue;
	    private Action<bool> _setValue;

	    public AutoBuyerToggle()
		{
		    InitializeComponent();

			BindingContext = _context;

            // Labels longer than six characters switch to the smaller font resource.
            if (ToggleName.Text.Length > 6)
            {
                ToggleName.FontSize = (short)Application.Current.Resources["FontSize12"];
            }
		}

	    public void Init(App app, string name, Func<bool> getValue, Action<bool> setValue)
	    {
	        _app = app;
	        _name = name;
	        _getValue = getValue;
	        _setValue = setValue;

	        _app.TimeUpdater.SynchronizeWithGameThread(Update);
	    }

	    public void Connect()
	    {
	        _app.TimeUpdater.TickCompleted += Update;
			_app.TimeUpdater.SynchronizeWithGameThread(Update);
	    }
	    
	    public void Disconnect()
	    {
	        _app.TimeUpdater.TickCompleted -= Update;
		}

	    private void Update()
	    {
	        var isToggled = _getValue();
	        MainThread.InvokeOrQueue(_name, () => _context.IsToggled = isToggled);
        }

        private void OnAutoBuyToggled(object sender, TouchActionEventArgs e)
        {
	        if (e.Type == TouchActionType.Released)
	        {
	            AppServices.Instance.Sound.PlayClick();

	            _context.IsToggled = !_context.IsToggled;
				// The lambda reads IsToggled when the game thread runs it, not at the moment of
				// the tap.
				_app.TimeUpdater.SynchronizeWithGameThread(() => _setValue(_context.IsToggled));
			}
        }
	}
}
