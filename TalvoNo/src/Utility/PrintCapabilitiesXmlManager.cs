/*
 * Parses a Print Schema PrintCapabilities XML document from a stream once, in the constructor, and
 * keeps the results. These are a list of paper sizes, a list of input bins, and three nullable
 * flags for image optimization, duplex and draft printing. The constructor first records the
 * prefixes the document binds to the print schema keywords namespace and to a vendor namespace. It
 * then walks every Feature element and dispatches each by its name attribute to one of five
 * private readers. Feature and option names are matched as plain text built from those prefixes,
 * so a document using other prefixes yields empty lists and null flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace TalvoNo.Utility
{
    /// <summary>
    /// 印刷機能JobTicketXMLマネージャクラスです。
    /// </summary>
    class PrintCapabilitiesXmlManager
    {
        /// <summary>
        /// XMLドキュメントを保持します．
        /// </summary>
        private XmlDocument xmlDocument;

        /// <summary>
        /// プリントキーワードのプレフィクスを保持します．
        /// </summary>
        private string prefixPsk = string.Empty;

        /// <summary>
        /// Canonのプレフィクスを保持します．
        /// </summary>
        private string prefixSelnevel = string.Empty;

        /// <summary>
        /// スキーマのプレフィクスを保持します．
        /// </summary>
        private string prefixSchema = string.Empty;

        /// <summary>
        /// メディアサイズのリストを保持します．
        /// </summary>
        private List<MediaSizeInformation> mediaSizeList = new List<MediaSizeInformation>();

        /// <summary>
        /// 給紙トレイのリストを保持します．
        /// </summary>
        private List<InputBinInformation> inputBinList = new List<InputBinInformation>();

        /// <summary>
        /// 保持する印刷設定のJobTicketを一時的に外部に公開します。
        /// </summary>
        public bool? ImageOptimizer
        {
            // Null means no PageImageOptimizer feature, or no ON option within it, was found;
            // otherwise setImageOptimize stores true or false.
            get { return this.imageOptimizer; }
        }

        /// <summary>
        /// 画像最適化の値を保持します．
        /// </summary>
        private bool? imageOptimizer = null;

        /// <summary>
        /// 保持する印刷設定のJobTicketを一時的に外部に公開します。
        /// </summary>
        public bool? Duplex
        {
            // This is only ever null or true, because setDuplex never assigns false.
            get { return this.duplex; }
        }

        /// <summary>
        /// 両面印刷の値を保持します。
        /// </summary>
        private bool? duplex = null;

        /// <summary>
        /// 保持する印刷設定のJobTicketを一時的に外部に公開します。
        /// </summary>
        public bool? Draft
        {
            // This is only ever null or true, as with Duplex.
            get { return this.draft; }
        }

        /// <summary>
        /// ドラフトモード印刷の値を保持します。
        /// </summary>
        private bool? draft = null;

        /// <summary>
        /// printxxx.xmlを読み込むstream
        /// </summary>
        /// <param name="stream">printxxxStream</param>
        public PrintCapabilitiesXmlManager(Stream stream)
        {
            // ストリームからXMLドキュメントをロードします。
            this.xmlDocument = new XmlDocument();
            // Load reads the whole stream and throws XmlException on malformed XML, which makes
            // construction fail.
            this.xmlDocument.Load(stream);

            // WindowsスキーマおよびCanonのプレフィクスを取得します。
            this.prefixSchema = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
            // prefixSchema holds the framework namespace URI. This overload matches by local name
            // and namespace whatever prefix the document uses, unlike the text comparisons of
            // feature names below.
            XmlNodeList rootNodeListPrinter = this.xmlDocument.GetElementsByTagName("PrintCapabilities", this.prefixSchema);
            foreach (XmlNode rootNodePrinter in rootNodeListPrinter)
            {
                // GetPrefixOfNamespace returns an empty string when no prefix is bound. If several
                // PrintCapabilities elements exist, the last one's prefixes are kept.
                this.prefixSelnevel = rootNodePrinter.GetPrefixOfNamespace("http://www.selnevel.com/ns/printschema/inkjet/v100");
                this.prefixPsk = rootNodePrinter.GetPrefixOfNamespace("http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
            }

            // XMLドキュメントからデータを読み込みます。
            XmlNodeList nodeList = this.xmlDocument.GetElementsByTagName("Feature", this.prefixSchema);
            // GetElementsByTagName returns all descendants, so nested Feature elements are visited
            // too, in document order.
            foreach (XmlElement element in nodeList)
            {
                // もしElementのname属性が"PageMediaSize"を指しているなら、
                // MediaSizeのデータを読み込みます。
                String featureName = element.Attributes.GetNamedItem("name").Value;

                // Names are compared as exact text; with the prefix psk, this matches
                // "psk:PageMediaSize". An empty prefix gives ":PageMediaSize", which a well-formed
                // name never equals.
                if (featureName == this.prefixPsk + ":PageMediaSize")
                {
                    // MediaSizeのデータを読み込みます。
                    this.SetPageMediaSize(element);
                }
                else if (featureName == this.prefixPsk + ":JobInputBin")
                {
                    // 給紙トレイのデータを読み込みます．
                    this.SetJobInputBin(element);
                }
                else if (featureName == this.prefixSelnevel + ":PageImageOptimizer")
                {
                    // The image optimizer feature is looked up under the vendor prefix; the other
                    // four are looked up under the keywords prefix.
                    setImageOptimize(element);
                }
                else if (featureName == this.prefixPsk + ":JobDuplexAllDocumentsContiguously")
                {
                    setDuplex(element);
                }
                else if (featureName == this.prefixPsk + ":PageOutputQuality")
                {
                    setDraft(element);
                }
            }
        }

        /// <summary>
        /// PageMediaSize のデータを読み込み、mediaSizeList に追加します．
        /// </summary>
        /// <param name="rootElement">PageMediaSize が記述された xml ドキュメントのノード集合</param>
        private void SetPageMediaSize(XmlElement rootElement)
        {
            // Option elements at any depth under this feature are read.
            XmlNodeList optionNodeList = rootElement.GetElementsByTagName("Option", this.prefixSchema);

            XmlElement element;
            MediaSizeInformation mediaSize;
            XmlNodeList nodeList;
            XmlText text;
            XmlNodeList scoredPropertyNodeList;
            // 各オプションの PageMediaSize 属性を読み込みます．
            foreach (XmlElement optionElement in optionNodeList)
            {
                element = (XmlElement)optionElement;

                // ひとつの MediaSize の情報を保持する Class です．
                // この中に各プロパティを入れて一つの size とします．
                mediaSize = new MediaSizeInformation();
                // An option without a name attribute is skipped.
                if (element.Attributes.GetNamedItem("name") != null)
                {
                    mediaSize.Name = element.Attributes.GetNamedItem("name").Value;

                    // MediaSize の表示名を取得し、mediaSize に格納します．
                    if (element.Attributes.GetNamedItem("constrained") != null)
                    {
                        // そのメディアが PrintTicket で設定可能かどうかを保持します．
                        // ここでは専用印刷機能設定ファイルで PRINT_TICKET_SETTINGS により
                        // constrained 属性が付与されていれば PrintTicket で設定可能と判断しています．
                        if (element.Attributes.GetNamedItem("constrained").Value.Contains("PrintTicketSettings"))
                        {
                            mediaSize.IsConstrained = true;
                        }
                        else
                        {
                            // Options with no constrained attribute never reach this branch and
                            // are left out of mediaSizeList entirely.
                            mediaSize.IsConstrained = false;
                        }

                        // This matches every Property descendant of the option, including any
                        // nested inside ScoredProperty elements.
                        nodeList = element.GetElementsByTagName("Property", this.prefixSchema);

                        foreach (XmlElement nodeElement in nodeList)
                        {
                            // Expects the shape Property > child > text and takes the text of that
                            // child's first node. Each match overwrites DisplayName, so the last
                            // Property in document order wins.
                            text = (XmlText)nodeElement.FirstChild.FirstChild;
                            mediaSize.DisplayName = text.Value;
                        }

                        // MediaSize の 幅と高さを取得し、mediaSize に格納します．
                        scoredPropertyNodeList = element.GetElementsByTagName("ScoredProperty", this.prefixSchema);
                        foreach (XmlElement scoredPropertyNode in scoredPropertyNodeList)
                        {
                            // Only the MediaSizeWidth and MediaSizeHeight scored properties are
                            // used; all others are ignored.
                            string scoredAttribute = scoredPropertyNode.Attributes.GetNamedItem("name").Value;

                            if (scoredAttribute == this.prefixPsk + ":MediaSizeWidth")
                            {
                                XmlNode tmpNode = scoredPropertyNode.FirstChild;
                                // An empty value element leaves Width at its default instead of
                                // being parsed.
                                if (tmpNode.HasChildNodes)
                                {
                                    text = (XmlText)tmpNode.FirstChild;
                                    // Double.Parse uses the current culture; for example, "210000"
                                    // becomes 210000.0, while non-numeric text throws out of the
                                    // constructor.
                                    mediaSize.Width = Double.Parse(text.Value);
                                }
                            }
                            else if (scoredAttribute == this.prefixPsk + ":MediaSizeHeight")
                            {
                                XmlNode tmpNode = scoredPropertyNode.FirstChild;
                                if (tmpNode.HasChildNodes)
                                {
                                    text = (XmlText)tmpNode.FirstChild;
                                    // Height is handled the same way as width, and a size missing
                                    // either dimension is still added with that dimension left at
                                    // its default.
                                    mediaSize.Height = Double.Parse(text.Value);
                                }
                            }
                        }

                        // これまで読み込んだ情報を mediaSizeList に格納します．
                        this.mediaSizeList.Add(mediaSize);
                    }
                }
            }
        }

        /// <summary>
        /// JobInputBin のデータを読み込んで inputBinList に追加します．
        /// </summary>
        /// <param name="rootElement">JobInputBin が記述された xml ドキュメントのノード集合</param>
        private void SetJobInputBin(XmlElement rootElement)
        {
            // 給紙トレイの選択が可能かどうかを判定します．

            // Element nodeList に JobInputBin のサブツリーを取得します．
            XmlNodeList optionNodeList = rootElement.GetElementsByTagName("Option", this.prefixSchema);
            XmlElement element;
            InputBinInformation inputBin;
            string constrainedValue;
            XmlNodeList nodeList;
            XmlText text;
            foreach (XmlElement optionElement in optionNodeList)
            {
                element = optionElement;

                // 給紙トレイの情報を保持する InputBinInformation です．
                inputBin = new InputBinInformation();
                inputBin.Name = element.Attributes.GetNamedItem("name").Value;
                // Only options carrying a constrained attribute are added to inputBinList; all
                // others are dropped.
                if (element.Attributes.GetNamedItem("constrained") != null)
                {
                    constrainedValue = element.Attributes.GetNamedItem("constrained").Value;
                    // The same PrintTicketSettings text test used for media sizes decides
                    // IsConstrained.
                    if (constrainedValue.Contains("PrintTicketSettings"))
                    {
                        inputBin.IsConstrained = true;
                    }
                    else
                    {
                        inputBin.IsConstrained = false;
                    }

                    // 給紙トレイの表示名を取得します．
                    nodeList = element.GetElementsByTagName("Property", this.prefixSchema);
                    foreach (XmlElement nodeElement in nodeList)
                    {
                        // As in SetPageMediaSize, the last Property in document order supplies
                        // DisplayName.
                        text = (XmlText)nodeElement.FirstChild.FirstChild;
                        inputBin.DisplayName = text.Value;
                    }

                    // これまで読み込んだ情報を inputBinList に格納します．
                    this.inputBinList.Add(inputBin);
                }
            }
        }

        /// <summary>
        /// printxxx.xmlよりimageOptimizerの情報を取得し、imageOptimizerに保存します。
        /// </summary>
        /// <param name="rootElement">PageImageOptimizer が記述された xml ドキュメントのノード集合</param>
        private void setImageOptimize(XmlElement rootElement)
        {
            XmlNodeList optionNodeList = rootElement.GetElementsByTagName("Option", this.prefixSchema);

            // Only an option named with the vendor prefix plus ":ON" matters, and the loop stops
            // at the first one found.
            foreach (XmlElement optionElement in optionNodeList)
            {
                string optionName = optionElement.Attributes.GetNamedItem("name").Value;

                // "ON"が見付かった場合
                if (optionName.Equals(this.prefixSelnevel + ":ON"))
                {
                    // constrained属性付きか判定します。
                    if (optionElement.Attributes.GetNamedItem("constrained") != null &&
                        optionElement.Attributes.GetNamedItem("constrained").Value.Contains("PrintTicketSettings"))
                    {
                        // constrained属性付きは、機能することが無いのでfalse(OFF)。
                        this.imageOptimizer = false;
                        break;
                    }
                    else
                    {
                        // An ON option with no constrained attribute, or one whose value lacks
                        // PrintTicketSettings, yields true.
                        this.imageOptimizer = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// printxxx.xmlより両面印刷の情報を取得し、duplexに保存します。
        /// </summary>
        /// <param name="rootElement">JobDuplexAllDocumentsContiguously が記述された xml ドキュメントのノード集合</param>
        private void setDuplex(XmlElement rootElement)
        {
            // Either the long-edge or the short-edge two-sided option can set duplex.
            XmlNodeList optionNodeList = rootElement.GetElementsByTagName("Option", this.prefixSchema);

            foreach (XmlElement optionElement in optionNodeList)
            {
                string optionName = optionElement.Attributes.GetNamedItem("name").Value;

                // TwoSidedLongEdgeかShortEdgeが見付かった場合
                if (optionName.Equals(this.prefixPsk + ":TwoSidedLongEdge") ||
                    optionName.Equals(this.prefixPsk + ":TwoSidedShortEdge"))
                {
                    // An option with no constrained attribute is passed over, so duplex stays null
                    // unless some two-sided option carries a constrained value without
                    // PrintTicketSettings. In setImageOptimize, by contrast, a missing attribute
                    // yields true.
                    if (optionElement.Attributes.GetNamedItem("constrained") != null)
                    {
                        string constrainedText = optionElement.Attributes.GetNamedItem("constrained").Value;
                        // constrained(PrintTicketSetting)属性が無ければ
                        if (!constrainedText.Contains("PrintTicketSettings"))
                        {
                            // 機能するのでtrue(ON)。
                            this.duplex = true;
                            // The loop stops at the first qualifying option; options that do not
                            // qualify never set false.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// printxxx.xmlよりドラフトモード印刷の情報を取得し、draftに保存します。
        /// </summary>
        /// <param name="rootElement">PageOutputQuality が記述された xml ドキュメントのノード集合</param>
        private void setDraft(XmlElement rootElement)
        {
            XmlNodeList optionNodeList = rootElement.GetElementsByTagName("Option", this.prefixSchema);

            foreach (XmlElement optionElement in optionNodeList)
            {
                string optionName = optionElement.Attributes.GetNamedItem("name").Value;

                // Draftが見付かった場合
                if (optionName.Equals(this.prefixPsk + ":Draft"))
                {
                    // As in setDuplex, a Draft option with no constrained attribute leaves draft
                    // null.
                    if (optionElement.Attributes.GetNamedItem("constrained") != null)
                    {
                        string constrainedText = optionElement.Attributes.GetNamedItem("constrained").Value;
                        // constrained(PrintTicketSetting)属性が無ければ
                        if (!constrainedText.Contains("PrintTicketSettings"))
                        {
                            // 機能するのでtrue(ON)。
                            this.draft = true;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// メディアサイズ情報リストを配列に変換して取得します。
        /// </summary>
        /// <returns>メディアサイズ情報</returns>
        public MediaSizeInformation[] GetMediaSizeArray()
        {
            // Each call returns a new array copied from the list, so changing the array does not
            // alter the stored list.
            return mediaSizeList.ToArray();
        }

        /// <summary>
        /// 給紙トレイ情報リストを配列に変換して取得します．
        /// </summary>
        /// <returns>給紙トレイ情報リスト</returns>
        public InputBinInformation[] GetInputBinArray()
        {
            // Copies the same way as GetMediaSizeArray, and is empty when no JobInputBin option
            // qualified.
            return inputBinList.ToArray();
        }
    }
}
