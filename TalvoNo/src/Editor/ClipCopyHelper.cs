/*
 * Handles deleting, copying, cutting and pasting clips on the editor canvas, using a shared
 * MainCanvasData and the UserControl it redraws. Copy and cut record their mode in data.CopyState
 * and enable pasting. Paste reads that mode, hands the work to ClipCopy and EditManager, and after
 * a cut returns the state to Normal. Cut always raises AddUndoEvent, delete raises it when asked,
 * and paste raises it when any clip is selected afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNo.Utility;
using TalvoNo.Properties;
using System.Windows;
using System.Windows.Controls;

namespace TalvoNo.Editor
{
    class ClipCopyHelper
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler AddUndoEvent = (sender, args) => { };
        public event EventHandler StartCreatePng = (sender, args) => { };
        public event EventHandler OnUpdataPageDataCollection = (sender, args) => { };

        private MainCanvasData data;
        private UserControl mainCanvas;

        public ClipCopyHelper(MainCanvasData canvasData,UserControl control)
        {
            this.data = canvasData;
            this.mainCanvas = control;
        }

        /// <summary>
        /// The page count is recomputed after removal so that it matches the remaining visible
        /// clips.
        /// </summary>
        public void DeleteClips(bool addUndo)
        {
            data.ClipListHelper.DeleteClips();
            data.ClipListHelper.ClearSelection();
            data.PageCount = CalcPageCount();

            mainCanvas.InvalidateVisual();

            if (addUndo)
            {
                AddUndoEvent(this, EventArgs.Empty);
            }
        }

        public void CopyClips()
        {
            data.CopyState = ClipCopyState.Copy;
            data.CommandState.IsPasteEnable = true;
            ClipCopy clipCopy = new ClipCopy(data.ClipListHelper, data.MoveRange);
            clipCopy.Copy();
        }

        /// <summary>
        /// Unlike copy, cut also redraws the canvas and records an undo step.
        /// </summary>
        public void CutClips()
        {
            data.CopyState = ClipCopyState.Cut;
            data.CommandState.IsPasteEnable = true;

            ClipCopy clipCopy = new ClipCopy(data.ClipListHelper, data.MoveRange);
            clipCopy.Cut();

            mainCanvas.InvalidateVisual();

            AddUndoEvent(this, EventArgs.Empty);
        }

        public void PasteClips(Size canvasSize)
        {
            // Clips marked as copied and clips marked as cut are gathered together, so both count
            // toward the image-clip checks below.
            List<ClipData> clipdataList = data.ClipListHelper.GetClipDataListFromCopyState(ClipCopyState.Copy);
            clipdataList.AddRange(data.ClipListHelper.GetClipDataListFromCopyState(ClipCopyState.Cut));

            int imageClipCount = 0;

            foreach(ClipData clip in clipdataList)
            {
                if (clip.GetClipType() == ClipTypes.Image)
                {
                    imageClipCount++;
                }
            }

            // If the clip list is already full and any image clip would be pasted, the paste is
            // refused with a warning.
            if (data.ClipListHelper.IsClipCountMax() && imageClipCount > 0)
            {
                MessageBoxEx.ShowMessage(Resources.messageClipMaxPaste, Resources.messageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Going past 99 image clips (for example 95 existing plus 5 pasted is 100) only shows
            // a message; the paste still goes ahead.
            if ((imageClipCount + data.ClipListHelper.GetImageClipCount()) > 99 && imageClipCount > 0)
            {
                MessageBoxEx.ShowMessage(Resources.messageClipMaxPaste, Resources.messageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }


            ClipCopy clipCopy = new ClipCopy(data.ClipListHelper, data.MoveRange);
            EditManager edit = new EditManager(data.ClipListHelper, data.PageManager, canvasSize, GripTypes.Move, data.MoveRange, data.EditorElement);

           // The paste returns the new page count, which replaces the stored one.
           data.PageCount = clipCopy.Paste(data.CopyState, data.PageCount, edit, data.ContextMenuPosition);

            // A cut can be pasted only once: paste is disabled again and copy and cut are
            // re-enabled. After a copy, paste stays enabled for repeated pastes.
            if (data.CopyState == ClipCopyState.Cut)
            {
                data.CopyState = ClipCopyState.Normal;
                data.CommandState.IsPasteEnable = false;
                data.CommandState.IsCopyEnable = true;
                data.CommandState.IsCutEnable = true;
            }
            data.ContextMenuPosition = new Point(-1, -1);

            // The IDs of the clips selected after the paste decide whether the PNG step, the
            // re-render and the undo step run.
            List<ClipData> selectClipsList = data.ClipListHelper.GetSelectedClipList();
            List<int> selectClipsIdList = new List<int>();
            foreach (ClipData selectClips in selectClipsList)
            {
                selectClipsIdList.Add(selectClips.GetID());
            }

            int[] clipId = selectClipsIdList.ToArray();

            OnUpdataPageDataCollection(this,EventArgs.Empty);
            if (clipId.Length > 0)
            {
                StartCreatePng(this,EventArgs.Empty);
                List<ClipData> reRenderClipData = new List<ClipData>();
                // Each selected clip is set back to the Nomal state before it is re-rendered.
                foreach (int n in clipId)
                {
                    ClipData clip = data.ClipListHelper.GetClipDataFromID(n);
                    clip.SelectedState = ClipSelectedState.Nomal;
                    reRenderClipData.Add(clip);
                }

                data.CanvasRender.RefreshClipXps(reRenderClipData);

                AddUndoEvent(this, EventArgs.Empty); //undo追加
            }
        }


        /// <summary>
        /// Finds the lowest bottom edge among visible clips (top Y plus height times zoom) and
        /// divides it by the page height. For example, an edge at 2500 with a height of 1000 gives
        /// 3 pages; with no visible clips the result is 1.
        /// </summary>
        private int CalcPageCount()
        {
            IEnumerable<ClipData> visbleClip = data.ClipListHelper.ClipList.Where(n => n.EditedData.Visible);

            double height = 0;

            foreach (var clip in visbleClip)
            {
                double maxHeight = clip.PageLeftTop.Y + clip.EditedData.EditedSize.Height * clip.EditedData.ClipZoom;

                if (height < maxHeight)
                {
                    height = maxHeight;
                }
            }

            return (int)(height / data.MoveRange.Height) + 1;
        }
    }
}
