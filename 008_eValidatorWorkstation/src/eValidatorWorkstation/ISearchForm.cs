namespace eValidatorWorkstation
{
    /// <summary>
    /// View of the profile search: PSearch hands it each match it finds.
    /// </summary>
    public interface ISearchForm
    {
        void AddItem(SearchMatch match);
    }
}
