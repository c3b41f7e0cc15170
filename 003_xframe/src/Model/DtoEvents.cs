/*
 * Wraps a list of Event items as a transfer object for event data.
 */
using System.Collections.Generic;

namespace xframe.Model {
    public class DtoEvents {
        public List<Event> Events;
    }
}
