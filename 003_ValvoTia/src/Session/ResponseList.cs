/*
 * A sortable observable collection of Response objects, adding no members.
 */
using ValvoTia.Utilities;

namespace ValvoTia.Session
{
    public class ResponseList : SortableObservableCollection<Response>
    {

    }
}
