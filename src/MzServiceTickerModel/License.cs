namespace MzServiceTickerModel
{
    /// <summary>
    /// A licence code as stored; MzAlmChecker reads what it grants.
    /// </summary>
    public class License : TrackedObject
    {
        public string Code { get; set; }
    }
}
