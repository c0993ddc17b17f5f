namespace TalvoNo.Editor
{
    using System;

    /// <summary>
    /// ClipControlDataを積むリスト。
    /// </summary>
    [Serializable]
    class ClipControlDataCollection : System.Collections.ObjectModel.ObservableCollection<ClipControlData>
    {
    }
}
