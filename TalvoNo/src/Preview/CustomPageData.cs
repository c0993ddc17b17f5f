/*
 * Wraps a PageData with display state for a page preview: a scale ratio and a PageElement that
 * supplies the header height. Print, PageArea and CheckBoxContent read and write straight through
 * to the wrapped PageData. Setters raise PropertyChanged for the property and for the values
 * derived from it, so bound views refresh together. The public event adds and removes handlers on
 * a private delegate that starts as an empty handler.
 */
using TalvoNo.Utility;
using System.ComponentModel;
using System.Windows;

namespace TalvoNo.Preview
{
    /// <summary>
    /// PageDataを拡張し表示等のデータを加えたクラス
    /// </summary>
    sealed class CustomPageData : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChangedイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { this.propertyChanged += value; }
            remove { this.propertyChanged -= value; }
        }

        /// <summary>
        /// Starting with a no-op handler lets the setters invoke the delegate without a null check,
        /// even when nothing is subscribed.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged = new PropertyChangedEventHandler(
            delegate(object sender, PropertyChangedEventArgs args)
            {
                return;
            }
        );

        /// <summary>
        /// Replaced by the constructor's argument, so this initial instance is not the one the
        /// wrapper ends up holding.
        /// </summary>
        PageData pageData = new PageData();

        PageElement pageElement = new PageElement();

        /// <summary>
        /// 1.0 means unscaled.
        /// </summary>
        double scaleRatio = 1.0;

        public CustomPageData(PageData pageData)
        {
            this.pageData = pageData; 
        }
        
        public double ScaleRatio
        {
            get
            {
                return this.scaleRatio;
            }
            set
            {
                this.scaleRatio = value;
                this.propertyChanged(this, new PropertyChangedEventArgs("ScaleRatio"));
            }
        }
        public double HeaderHeight
        {
            get
            {
                // Read from PageElement, which is why the PageElement setter also announces
                // HeaderHeight.
                return this.PageElement.OptionMargin.Top;
            }
        }

        public PageData PageData
        {
            set
            {
                this.pageData = value;
                // A new PageData changes everything read through it, so the forwarding properties
                // are announced as well.
                this.propertyChanged(this, new PropertyChangedEventArgs("PageData"));
                this.propertyChanged(this, new PropertyChangedEventArgs("PageArea"));
                this.propertyChanged(this, new PropertyChangedEventArgs("CheckBoxContent"));
            }
            get
            {
                return this.pageData;
            }
        }

        public bool Print
        {
            set
            {
                this.pageData.Print = value;
                this.propertyChanged(this, new PropertyChangedEventArgs("Print"));
                // PrintFilterVisibility is computed from Print, so it has to be announced with it.
                this.propertyChanged(this, new PropertyChangedEventArgs("PrintFilterVisibility"));

            }
            get
            {
                return this.pageData.Print;
            }
        }

        public Visibility PrintFilterVisibility
        {
            get
            {
                // A page not marked for printing shows the filter; Hidden rather than Collapsed
                // keeps its layout space when it disappears.
                if (this.Print == false)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Hidden;
                }
            }
        }

        public Rect PageArea
        {
            set
            {
                // No notification is raised here; within this class only replacing PageData
                // announces PageArea.
                this.pageData.PageArea = value;
            }
            get
            {
                return this.pageData.PageArea;
            }
        }

        public string CheckBoxContent
        {
            set
            {
                this.pageData.CheckBoxContent = value;
                this.propertyChanged(this, new PropertyChangedEventArgs("CheckBoxContent"));
 
            }
            get
            {
                return this.pageData.CheckBoxContent;
            }
        }

        public PageElement PageElement
        {
            set
            {
                this.pageElement = value;
                this.propertyChanged(this, new PropertyChangedEventArgs("PageElement"));
                this.propertyChanged(this, new PropertyChangedEventArgs("ElementVisibility"));
                this.propertyChanged(this, new PropertyChangedEventArgs("HeaderHeight"));
                this.propertyChanged(this, new PropertyChangedEventArgs("FooterHeight"));
            }
            get
            {
                return this.pageElement;
            }
        }
    }
}
