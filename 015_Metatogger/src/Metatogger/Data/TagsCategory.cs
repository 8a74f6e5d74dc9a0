using Metatogger.Properties;

namespace Metatogger.Data
{
    /// <summary>
    ///     Determines tag category, which is how Metatogger allows for filtering by category, or Common/Uncommon.
    /// </summary>
    public enum TagsCategory
    {
        /// <summary>
        ///     Show all tags.
        /// </summary>
        All,

        /// <summary>
        ///     Show only tags the user has selected as being 'common'.
        /// </summary>
        Common,

        /// <summary>
        ///     Show only tags the user has selected as being 'uncommon'.
        /// </summary>
        Uncommon,
        /// <summary>
        ///     Show only cover art tags.
        /// </summary>
        Image,
        /// <summary>
        ///     Show tags specified by customization settings.
        /// </summary>
        Specified,
        /// <summary>
        ///     Show tags not contained to any category.
        /// </summary>
        Exotic,
        /// <summary>
        /// Set apart from Exotic, which covers tags outside every category; None carries no
        /// documented meaning of its own.
        /// </summary>
        None
    }
}
