/*
 * Holds the enabled state of each editor command (undo, redo, clip delete, copy, cut, paste, text
 * edit, text, image and page insert, page remove, auto arrange) and the checked state of text
 * editing, so bound controls can follow them. Every setter stores its value and then calls
 * OnPropertyChanged with the property's own name, which is how listeners learn of the change. A
 * notification is raised on every set, even when the new value equals the old one. The insert,
 * page remove and auto arrange flags start true; the rest start false.
 */
using System;
using System.ComponentModel;

namespace TalvoNo.Editor
{
    [Serializable]
    class EditorCommandStateData : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field only; writing it directly skips the change notification, so other members
        /// should go through IsUndoEnable.
        /// </summary>
        private bool isUndoEnable;
        public bool IsUndoEnable
        {
            get { return this.isUndoEnable; }
            set 
            { 
                this.isUndoEnable = value;
                // The string must match the property name exactly; a misspelling leaves bound
                // controls showing the old state without any error.
                this.OnPropertyChanged("IsUndoEnable");
            }
        }

        private bool isRedoEnable;
        public bool IsRedoEnable
        {
            get { return this.isRedoEnable; }
            set 
            { 
                this.isRedoEnable = value;
                this.OnPropertyChanged("IsRedoEnable");
            }
        }

        private bool isClipDeleteEnable;
        public bool IsClipDeleteEnable
        {
            get { return this.isClipDeleteEnable; }
            set 
            { 
                this.isClipDeleteEnable = value;
                this.OnPropertyChanged("IsClipDeleteEnable");
            }
        }

        private bool isCopyEnable;
        public bool IsCopyEnable
        {
            get { return this.isCopyEnable; }
            set 
            { 
                this.isCopyEnable = value;
                this.OnPropertyChanged("IsCopyEnable");
            }
        }

        private bool isCutEnable;
        public bool IsCutEnable
        {
            get { return this.isCutEnable; }
            set
            {
                this.isCutEnable = value;
                this.OnPropertyChanged("IsCutEnable");
            }
        }

        private bool isPasteEnable;
        public bool IsPasteEnable
        {
            get { return this.isPasteEnable; }
            set 
            { 
                this.isPasteEnable = value;
                this.OnPropertyChanged("IsPasteEnable");
            }
        }

        private bool isTextEditEnable;
        public bool IsTextEditEnable
        {
            get { return this.isTextEditEnable; }
            set 
            { 
                this.isTextEditEnable = value;
                this.OnPropertyChanged("IsTextEditEnable");
            }
        }

        /// <summary>
        /// Starts true, unlike the flags above, so text insertion is offered before anything sets
        /// it.
        /// </summary>
        private bool isTextInsertEnable = true;
        public bool IsTextInsertEnable
        {
            get { return this.isTextInsertEnable; }
            set
            {
                this.isTextInsertEnable = value;
                this.OnPropertyChanged("IsTextInsertEnable");
            }
        }

        private bool isImageInsertEnable = true;
        public bool IsImageInsertEnable
        {
            get { return this.isImageInsertEnable; }
            set
            {
                this.isImageInsertEnable = value;
                this.OnPropertyChanged("IsImageInsertEnable");
            }
        }

        private bool isPageInsertEnable = true;
        public bool IsPageInsertEnable
        {
            get { return this.isPageInsertEnable; }
            set
            {
                this.isPageInsertEnable = value;
                this.OnPropertyChanged("IsPageInsertEnable");
            }
        }

        private bool isPageRemoveEnable = true;
        public bool IsPageRemoveEnable
        {
            get { return this.isPageRemoveEnable; }
            set
            {
                this.isPageRemoveEnable = value;
                this.OnPropertyChanged("IsPageRemoveEnable");
            }
        }

        private bool isAutoArrangeEnable = true;
        public bool IsAutoArrangeEnable
        {
            get { return this.isAutoArrangeEnable; }
            set
            {
                this.isAutoArrangeEnable = value;
                this.OnPropertyChanged("IsAutoArrangeEnable");
            }
        }

        /// <summary>
        /// Written out as false, which is also the field default; this is a checked state rather
        /// than an enable flag.
        /// </summary>
        private bool isEditTextChecked = false;
        public bool IsEditTextChecked
        {
            get { return this.isEditTextChecked; }
            set
            {
                this.isEditTextChecked = value;
                this.OnPropertyChanged("IsEditTextChecked");
            }
        }

        /// <summary>
        /// プロパティ変更時のイベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// プロパティ変更
        /// </summary>
        /// <param name="name">プロパティ名</param>
        protected void OnPropertyChanged(string name)
        {
            // With no subscribers the event is null, so on an unbound instance a set becomes a
            // plain field write.
            if (PropertyChanged != null)
            {
                // The sender is this instance and the args carry only the name; listeners read the
                // new value back through the property.
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
