/*
 * View model for the scan page that sets its title to Authenticate.
 */
namespace WelraTix.DorsaZa.ViewModels
{
    public class ScanViewModel : BaseViewModel
    {
        public ScanViewModel()
        {
            Title = "Authenticate";
        }
    }
}
