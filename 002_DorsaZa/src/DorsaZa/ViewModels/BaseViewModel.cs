/*
 * Base view model that holds only a settable page title.
 */
namespace WelraTix.DorsaZa.ViewModels
{
    public class BaseViewModel
    {
        public string Title { get; set; }
    }
}
