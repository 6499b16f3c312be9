namespace CysaRix.SharePoint.Common
{
    /// <summary>
    /// What the parts' features share: Version, the version of the common library, which the
    /// column parts append (?v=) to the URLs of the style sheets they register, so that a browser
    /// takes a sheet afresh after an upgrade.
    /// </summary>
    public static class FeatureReceiver
    {
        public static readonly string Version = typeof(FeatureReceiver).Assembly.GetName().Version.ToString();
    }
}
