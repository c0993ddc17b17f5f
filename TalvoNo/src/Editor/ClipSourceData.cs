/*
 * Holds the source description of a clip: its ID, type, URL, title and two sizes. Assigning ID or
 * Type raises IDValueChanged or TypeValueChanged, while the other properties are plain storage.
 * The event fields start as no-op delegates and are updated with a lock-free compare-and-swap
 * loop, so the setters can raise them without null checks.
 */
namespace TalvoNo.Editor
{
    using System;
    using System.Collections.Generic;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Serialization;
    using TalvoNo.Utility;

    /// <summary>クリップソースデータプロパティ定義</summary>
    [Serializable]
    class ClipSourceData
    {
        public event EventHandler IDValueChanged
        {
            // Combine and publish with CompareExchange; if another thread changed the field in the
            // meantime, retry with the value it returned, so no subscription is lost.
            add
            {
                EventHandler inst = this.idValueChanged;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Combine(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.idValueChanged, newValue, cmp);
                } while (inst != cmp);
            }
            // Same retry loop with Delegate.Remove; the private no-op default cannot be removed,
            // so the field never becomes null.
            remove
            {
                EventHandler inst = this.idValueChanged;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Remove(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.idValueChanged, newValue, cmp);
                } while (inst != cmp);
            }
        }

        /// <summary>
        /// This non-null no-op default lets the ID setter invoke the event directly.
        /// </summary>
        private EventHandler idValueChanged = delegate(object sender, EventArgs args)
        {
            return;
        };

        /// <summary>
        /// Same pattern as IDValueChanged, raised by the Type setter.
        /// </summary>
        public event EventHandler TypeValueChanged
        {
            add
            {
                EventHandler inst = this.typeValueChanged;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Combine(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.typeValueChanged, newValue, cmp);
                } while (inst != cmp);
            }
            remove
            {
                EventHandler inst = this.typeValueChanged;
                EventHandler cmp;
                do
                {
                    cmp = inst;
                    EventHandler newValue = (EventHandler)Delegate.Remove(cmp, value);
                    inst = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.typeValueChanged, newValue, cmp);
                } while (inst != cmp);
            }
        }

        private EventHandler typeValueChanged = delegate(object sender, EventArgs args)
        {
            return;
        };

        private int id;
        private ClipTypes type;
        private string url;
        private string title;
        private Size originalSize;
        private Size bmpSize;


        /// <summary>クリップのIDを設定・取得する</summary>
        public int ID
        {
            get
            {
                return this.id;
            }

            // Raises IDValueChanged on every assignment, even when the value is the same.
            set
            {
                this.id = value;
                idValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>生成するClipの種類を表す</summary>
        public ClipTypes Type
        {
            get
            {
                return this.type;
            }

            // Also raises on every assignment, like ID.
            set
            {
                this.type = value;
                typeValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>渡されたURI文字列を表す</summary>
        public string Url
        {
            get
            {
                return this.url;
            }

            set
            {
                this.url = value;
            }
        }

        /// <summary>渡されたタイトル文字列を表す</summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>Imageのサイズ情報を設定・取得する</summary>
        public Size OriginalSize
        {
            get
            {
                return this.originalSize;
            }

            set
            {
                this.originalSize = value;
            }
        }

        /// <summary>Imageのサイズ情報を設定・取得する</summary>
        public Size BmpSize
        {
            get
            {
                return this.bmpSize;
            }

            set
            {
                this.bmpSize = value;
            }
        }

        #region コンストラクタ

        /// <summary>クラスのインスタンスを初期化します。</summary>
        public ClipSourceData()
        {
            // Assignments go through the properties, so both change events are raised here; field
            // initializers run before the constructor body, so only the no-op defaults are
            // attached at this point.
            this.ID = 0;
            this.Type = ClipTypes.Image;
            this.Url = "";
            this.Title = "";
            this.OriginalSize = new Size(0d, 0d);
            this.BmpSize = new Size(0d, 0d);
        }
        #endregion
    }
}
