namespace WELNEVEL.NAVIS.NavisDb
{
    /// <summary>
    /// Names the texts of Resources.resx for TH's ResxTranslationProvider.
    /// </summary>
    internal class Resources
    {
    }
}
