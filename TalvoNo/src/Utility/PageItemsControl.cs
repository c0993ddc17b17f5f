using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TalvoNo.Utility
{
    /// <summary>
    /// Shows the pages of its DataContext, a list of page data, on a canvas, each at its PageArea.
    /// </summary>
    internal class PageItemsControl : ItemsControl
    {
        public PageItemsControl()
        {
            this.SetBinding(ItemsControl.ItemsSourceProperty, new Binding());
            this.ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
        }

        /// <summary>
        /// Sets the template each page is shown with.
        /// </summary>
        public void SetDataTemplate(DataTemplate template)
        {
            this.ItemTemplate = template;
        }

        /// <summary>
        /// Places the page's container at the top-left corner of its PageArea.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            FrameworkElement container = (FrameworkElement)element;
            container.SetBinding(Canvas.LeftProperty, "PageArea.X");
            container.SetBinding(Canvas.TopProperty, "PageArea.Y");
        }
    }
}
