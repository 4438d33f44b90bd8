namespace ExponentialIdle.View
{
    public partial class CustomTheorySelectorPopup : PopupContentView
    {
    }
}
