/*
 * Template selector base whose virtual SelectTemplate returns null for every item unless a
 * subclass overrides it.
 */
using System;

using Xamarin.Forms;
using xframe;
using xframe.Model;
using xframe.View;

namespace xframe.View
{
    public class XFrameDataTemplateSelector
    {
        public virtual DataTemplate SelectTemplate(Object item, BindableObject container)
        {
            return null;
        }
    }
}
