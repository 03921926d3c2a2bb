namespace ZALVAVIA.eValidator.UIControls
{
    using System.ComponentModel;
    using ComponentOwl.BetterListView;

    /// <summary>
    ///     Class LinkSubItem.
    /// </summary>
    [DesignerCategory("")]
    internal sealed class LinkSubItem : BetterListViewSubItem
    {
        /// <summary>
        ///     Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
    }
}
