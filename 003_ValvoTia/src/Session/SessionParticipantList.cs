/*
 * Observable participant collection that can be reordered by display name.
 */
using System.Linq;
using System.Collections.Generic;
using ValvoTia.Utilities;
using DojoPolling.Models;
using System.ComponentModel;

namespace ValvoTia.Session
{
    public class SessionParticipantList : SortableObservableCollection<SessionParticipant>
    {
        public SessionParticipantList()
        {
        }
        public SessionParticipantList(ICollection<SessionParticipant> data) : base(data)
        {

        }
        public void SortByName()
        {
            // OrderBy is stable, so equal names keep their current order; the sorted sequence is
            // handed to the base class's ApplySort.
            ApplySort(Items.OrderBy(item => item.DisplayName));
        }
    }
}
