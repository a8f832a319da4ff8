/*
 * Case changes on offer, from leaving text as is to upper, lower, title or first-letter capitals.
 */
namespace FreeCommander.Core.MultiRename
{
    public enum CaseTransformation
    {
        None,
        Uppercase,
        Lowercase,
        TitleCase,
        FirstLetterUpper
    }
}
