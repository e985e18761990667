/*
 * A ListView subclass that declares no members of its own.
 */
using Xamarin.Forms;

namespace Common.Controls
{
    public class ApptListView : ListView
    {
    }
}
