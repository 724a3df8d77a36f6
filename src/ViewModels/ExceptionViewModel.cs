/*
 * Carries the message text of an exception for display.
 */
namespace MzServiceTicker.ViewModels
{
    public class ExceptionViewModel
    {
        public string ExceptionMessage { get; set; }
    }
}
