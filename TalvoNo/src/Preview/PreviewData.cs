/*
 * Keeps preview pages in ascending PageNumber order, with at most one page per number, and guards
 * the list with a lock so pages can be added, removed and read from different threads.
 * pageIndexList mirrors the page numbers present and is used for the duplicate and presence
 * checks. Both lists change only together, inside the lock on pageElements.
 */
namespace TalvoNo.Preview
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>プレビューデータとなるクラスです。</summary>
    internal sealed class PreviewData
    {
        #region メンバ変数定義

        /// <summary>
        /// Sorted by PageNumber, ascending; also the lock object for every member.
        /// </summary>
        List<PageElement> pageElements = new List<PageElement>();
        /// <summary>
        /// Page numbers currently held, in insertion order; used only for membership checks.
        /// </summary>
        List<int> pageIndexList = new List<int>();
        #endregion

        #region コンストラクタ

        /// <summary>クラスのインスタンスを初期化します。</summary>
        public PreviewData()
        {
        }

        #endregion

        #region メソッド

        /// <summary>ページを追加します。</summary>
        /// <param name="pageElement">追加するページのページエレメント</param>
        public bool AddPage(PageElement pageElement)
        {
            lock (pageElements)
            {
                // A page whose number is already present is rejected, and the lists are left
                // unchanged.
                if (pageIndexList.Contains(pageElement.PageNumber))
                {
                    return false;
                }

                bool isAdded = false;
                // Scans from the end for the first page with a smaller number and inserts after
                // it. Example: with pages 1, 3 and 7, a new page 5 stops at index 1 and is
                // inserted at 2, giving 1, 3, 5, 7.
                for (int i = pageElements.Count - 1; i >= 0; --i)
                {
                    if (pageElement.PageNumber > pageElements[i].PageNumber)
                    {
                        pageElements.Insert(i + 1, pageElement);
                        pageIndexList.Add(pageElement.PageNumber);
                        isAdded = true;
                        break;
                    }
                }

                // No smaller number was found, because the list is empty or the new number is the
                // lowest, so the page goes first.
                if (!isAdded)
                {
                    pageElements.Insert(0, pageElement);
                    pageIndexList.Add(pageElement.PageNumber);
                }
            }
            return (true);
        }

        /// <summary>ページを削除します。</summary>
        /// <param name="pageElement">削除するページのページエレメント</param>
        /// <returns>削除対象のページを削除したらtrueを、存在しなかったらfalseを戻します。</returns>
        public bool RemovePage(PageElement pageElement)
        {
            lock (pageElements)
            {
                // Matching is by PageNumber, not by object, so any element with the same number
                // removes the stored one.
                if (false == pageIndexList.Contains(pageElement.PageNumber))
                {
                    return (false);
                }

                pageIndexList.Remove(pageElement.PageNumber);
                for (int i = 0; i < pageElements.Count; ++i)
                {
                    if (pageElements[i].PageNumber == pageElement.PageNumber)
                    {
                        pageElements.RemoveAt(i);
                        break;
                    }
                }
            }
            return (true);
        }

        /// <summary>ページエレメントを戻します。</summary>
        /// <param name="pageNumber">ページのページ番号</param>
        /// <returns>ページエレメントを戻します。</returns>
        public PageElement GetPageElementByPageNumber(int pageNumber)
        {
            lock (pageElements)
            {
                // Returns null when the number is absent.
                if (false == pageIndexList.Contains(pageNumber))
                {
                    return (null);
                }

                for (int i = 0; i < pageElements.Count; ++i)
                {
                    if (pageElements[i].PageNumber == pageNumber)
                    {
                        return (pageElements[i]);
                    }
                }
            }
            return (null);
        }

        /// <summary>プレビューデータのページ数を戻します。</summary>
        /// <returns>プレビューデータのページ数を戻します。</returns>
        public int GetPageCount()
        {
            int pageCount;

            lock (pageElements)
            {
                pageCount = pageElements.Count;
            }
            return (pageCount);
        }

        /// <summary>
        /// The array is new and in ascending page order; later adds or removes do not change it,
        /// though the PageElement objects themselves are shared.
        /// </summary>
        public PageElement[] GetAllPages()
        {
            // Copies under the same lock as the other members, so the copy is never taken while
            // another thread changes the list.
            lock (pageElements)
            {
                return (pageElements.ToArray());
            }
        }
        #endregion
    }
}
