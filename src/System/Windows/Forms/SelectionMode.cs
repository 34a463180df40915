/*
 * Enum of list selection modes: none, single, or two multiple styles.
 */
namespace System.Windows.Forms
{
    public enum SelectionMode
    {
        None,
        One,
        MultiSimple,
        MultiExtended
    }
}
