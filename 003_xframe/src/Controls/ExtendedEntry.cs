/*
 * Adds no members to Entry; it only gives the entry its own type.
 */
using Xamarin.Forms;

namespace xframe.Controls
{
    public class ExtendedEntry : Entry
    {
    }
}
