using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using TalvoNo.Utility;

namespace TalvoNo.Editor
{
    /// <summary>
    /// Copies, cuts and pastes the selected clips of a clip list. The clips to paste are the
    /// ones marked with their copy state; ClipCopyHelper keeps the canvas state, the messages and
    /// the undo step.
    /// </summary>
    class ClipCopy
    {
        /// <summary>
        /// The canvas's clip list helper, so that pasted image copies are recorded in the
        /// temporary clip IDs that are cleaned up at exit.
        /// </summary>
        private ClipListHelper clipListHelper;

        /// <summary>
        /// The editable size of one page.
        /// </summary>
        private Size moveRange;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="clipListHelper">The canvas's clip list helper; its list is changed in place.</param>
        /// <param name="moveRange">Editable size of one page.</param>
        public ClipCopy(ClipListHelper clipListHelper, Size moveRange)
        {
            this.clipListHelper = clipListHelper;
            this.moveRange = moveRange;
        }

        /// <summary>
        /// Marks the selected clips for copying; marks of an earlier copy or cut are cleared.
        /// </summary>
        public void Copy()
        {
            List<ClipData> selectedClips = clipListHelper.GetSelectedClipList();
            clipListHelper.ClearCopyState();
            clipListHelper.SetCopyState(selectedClips.ToArray(), ClipCopyState.Copy);
        }

        /// <summary>
        /// Marks the selected clips for cutting and hides them as a delete does; the paste shows
        /// them again.
        /// </summary>
        public void Cut()
        {
            List<ClipData> selectedClips = clipListHelper.GetSelectedClipList();
            clipListHelper.ClearCopyState();
            clipListHelper.SetCopyState(selectedClips.ToArray(), ClipCopyState.Cut);
            clipListHelper.DeleteClips();
        }

        /// <summary>
        /// Pastes the clips marked with the copy state and leaves them as the only selected clips.
        /// A copy pastes new clips with new IDs and copies of the image files, so it can be pasted
        /// again; a cut shows the cut clips again and clears their mark. With a context menu
        /// position, the pasted clips are moved so their top-left lands there; otherwise they stay
        /// where their sources were.
        /// </summary>
        /// <param name="state">Copy state of the clips to paste.</param>
        /// <param name="pageCount">Current page count.</param>
        /// <param name="editManager">Move manager built for the canvas.</param>
        /// <param name="contextMenuPosition">Canvas position of the context menu; (-1, -1) if unset.</param>
        /// <returns>The page count after the paste.</returns>
        public int Paste(ClipCopyState state, int pageCount, EditManager editManager, Point contextMenuPosition)
        {
            if (state == ClipCopyState.Normal)
            {
                return pageCount;
            }

            List<ClipData> sourceClips = clipListHelper.GetClipDataListFromCopyState(state);
            if (sourceClips.Count == 0)
            {
                return pageCount;
            }
            // Pasted clips are stacked on top in the Z-order their sources had.
            ClipSort.SortByZOrderAscending(sourceClips);
            clipListHelper.ClearSelection();

            List<ClipData> pastedClips = new List<ClipData>();
            foreach (ClipData source in sourceClips)
            {
                ClipData clip = source;
                if (state == ClipCopyState.Copy)
                {
                    // Image clips past the clip count limit are left out, as AddTail would.
                    if (source.GetClipType() == ClipTypes.Image && clipListHelper.IsClipCountMax())
                    {
                        continue;
                    }
                    int newId = clipListHelper.CreateId();
                    if (newId == -1)
                    {
                        break;
                    }

                    clip = new DeepCopyHelper<ClipData>(source).DeepCopy();
                    clip.EditedData.SourceData.ID = newId;
                    if (clip.GetClipType() == ClipTypes.Image)
                    {
                        CopyClipFiles(source.GetID(), newId);
                    }
                    // The add index makes the new image clip a temporary one, whose folder is
                    // removed at exit if the clip is gone by then.
                    clip.AddIndex = clipListHelper.GetNextAddIndex();
                    clipListHelper.AddTail(clip);
                }

                clip.CopyState = ClipCopyState.Normal;
                clip.EditedData.Visible = true;
                clip.ZOrder = clipListHelper.GetVisibleClipCount() - 1;
                clip.SelectedState = ClipSelectedState.Selected;
                // Rebuilt so the parts carry the new ID and image path.
                clip.SetClipControlData(moveRange);
                pastedClips.Add(clip);
            }

            if (pastedClips.Count == 0)
            {
                return pageCount;
            }

            if (contextMenuPosition != new Point(-1, -1))
            {
                // The move starts at the top-left of the pasted clips in print coordinates, so
                // the offset to the menu position carries that corner there.
                Point leftTop = pastedClips[0].PageLeftTop;
                foreach (ClipData clip in pastedClips)
                {
                    leftTop.X = Math.Min(leftTop.X, clip.PageLeftTop.X);
                    leftTop.Y = Math.Min(leftTop.Y, clip.PageLeftTop.Y);
                }
                editManager.SetTrackStartInfo(leftTop, true, true);
                return editManager.TrackClip(contextMenuPosition, Key.None, true);
            }

            // In place, a cut clip may lie below the last page if pages were removed meanwhile.
            int newPageCount = pageCount;
            foreach (ClipData clip in pastedClips)
            {
                int lastPage = clip.PageNumber + clip.ControlDataList.Count;
                if (newPageCount < lastPage)
                {
                    newPageCount = lastPage;
                }
            }
            return newPageCount;
        }

        /// <summary>
        /// Copies the files of an image clip to the folder of its new ID.
        /// </summary>
        private void CopyClipFiles(int sourceId, int newId)
        {
            string sourcePath = ApplicationConfigurations.DataFolderPath + string.Format("\\{0:D4}", sourceId);
            string newPath = ApplicationConfigurations.DataFolderPath + string.Format("\\{0:D4}", newId);
            Directory.CreateDirectory(newPath);
            // Files left by an earlier clip with the same ID are overwritten.
            foreach (string file in Directory.GetFiles(sourcePath))
            {
                File.Copy(file, Path.Combine(newPath, Path.GetFileName(file)), true);
            }
        }
    }
}
