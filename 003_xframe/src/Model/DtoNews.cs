/*
 * Wraps a list of FairsNews items, as returned by NewsService.RequestData.
 */
using System.Collections.Generic;

namespace xframe.Model {
    public class DtoNews {
        public List<FairsNews> News { get; set; }
    }
}
