namespace ZALVAVIA.eValidator.UIControls
{
    using System.ComponentModel;
    using ComponentOwl.BetterListView;

    /// <summary>
    ///     Class LinkItem.
    /// </summary>
    [DesignerCategory("")]
    internal sealed class LinkItem : BetterListViewItem
    {
        /// <summary>
        ///     Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
    }
}
