/*
 * Carries a login message and an array of jumbotron HTML fragments.
 */
namespace MzServiceTicker.ViewModels
{
    public class HomeViewModel
    {
        public string LoginMessage { get; set; }
        public string[] JumbotronHtml { get; set; }
    }
}
