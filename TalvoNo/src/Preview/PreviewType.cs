/*
 * Defines a fixed set of named PreviewType instances created once in the static constructor; each
 * private construction registers the instance under its name, so Parse maps a name back to that
 * same instance and falls back to Unknown.
 */
using System;
using System.Collections.Generic;

namespace TalvoNo.Preview
{
    /// <summary>
    /// プレビュー対象の項目を表現するクラス。
    /// シングルトン(定数)が定義されている。
    /// </summary>
    sealed class PreviewType
    {
        private static Dictionary<String, PreviewType> nameDictionary = null;
        public static readonly PreviewType SimpleClip;
        public static readonly PreviewType SimplePage;
        public static readonly PreviewType Update;
        public static readonly PreviewType DirectPrint;
        public static readonly PreviewType Unknown;
        private string name = string.Empty;

        /// <summary>
        /// 静的コンストラクタ。
        /// シングルトンのテーブルに登録する。
        /// </summary>
        static PreviewType()
        {
            // The dictionary must exist before any instance is built, since each constructor adds
            // itself to it.
            nameDictionary = new Dictionary<string, PreviewType>();
            SimpleClip = new PreviewType("SimpleClip");
            SimplePage = new PreviewType("SimplePage");
            DirectPrint = new PreviewType("DirectPrint");
            Update = new PreviewType("Update");
            Unknown = new PreviewType("Unknown");
        }

        /// <summary>
        /// 文字列からプレビュー対象を取得する。
        /// 対象が無ければUnknowを返す。
        /// </summary>
        public static PreviewType Parse(string previewTypeName)
        {
            PreviewType image;
            // Matching is exact and case-sensitive; a null name makes TryGetValue throw.
            if (!nameDictionary.TryGetValue(previewTypeName, out image))
            {
                image = PreviewType.Unknown;
            }
            return image;
        }

        /// <summary>
        /// 隠蔽コンストラクタ、定義を一箇所に保つために静的コンストラクタでのみ呼び出し
        /// </summary>
        private PreviewType(string name)
        {
            this.name = name;
            // A repeated name would make Add throw, so each name can be defined only once.
            nameDictionary.Add(name, this);
        }

        public override string ToString()
        {
            return this.name;
        }
        public string Name
        {
            get
            {
                return this.name;
            }
        }

    }
}
