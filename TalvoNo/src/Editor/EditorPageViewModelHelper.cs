/*
 * Declares a page-data helper whose only method, SetPageData, does nothing.
 */
namespace TalvoNo.Editor
{
    /// <summary>
    /// Pageデータの初期化Helper。
    /// </summary>
    class EditorPageViewModelHelper
    {
        public void SetPageData()
        {
        }
    }
}
