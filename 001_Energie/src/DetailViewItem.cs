/*
 * Plain data holder for a detail-view entry: title, icon source and target type.
 */
using System;
using xframe.Navigation;

namespace Energie {
    public class DetailViewItem {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
    }
}
