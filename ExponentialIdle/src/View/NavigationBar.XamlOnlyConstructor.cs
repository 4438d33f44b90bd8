/*
 * Builds the navigation bar view from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class NavigationBar : ContentView
  {
    public NavigationBar()
    {
      // Named XAML elements stay null until this call runs.
      InitializeComponent();
    }

  }

}
