/*
 * Turns a WPF PrintTicket into plain fields and writes edited fields back into a new ticket. The
 * constructor parses the ticket's XML for the paper size name, the input bin, the image-optimizer
 * switch and the binding edge. While doing so it records the prefixes the document binds to the
 * Print Schema and driver namespaces. It then copies orientation, duplex, quality, color, copies,
 * page order and collation from the ticket's typed properties. UpdatePrintTicket copies the ticket
 * XML node by node, putting the stored option names and media sizes in place, builds a new
 * PrintTicket from the result, and then applies the other fields through the typed properties. The
 * prefix fields found during parsing are reused when rewriting, so the two steps share that state.
 */
using System.IO;
using System.Printing;
using System.Xml;
using System.Collections.Generic;

namespace TalvoNo.Utility
{
    class PrintTicketXmlManager
    {
		#region member
		// 給紙トレイの情報
		private string inputBinName;
		// 用紙の情報
		private string mediaPaperName;
        /// <summary>給紙トレイ情報を取得・セットします</summary>
	    public string InputBinName
		{
            get { return this.inputBinName; }
            // The value is a full option name, prefix included, as read from the ticket.
            // UpdatePrintTicket writes it back verbatim as the JobInputBin option name.
            set { this.inputBinName = value; }
        }
        /// <summary>用紙情報を取得・セットします</summary>
	    public string MediaPaperName
		{
            get { return this.mediaPaperName; }
            // This value is also the key that UpdatePrintTicket looks up in the supported media
            // sizes to fill in width and height.
            set { this.mediaPaperName = value; }
        }
        // 高画質設定情報
	    private bool? imageOptimize;
	    /// <summary>
	    /// null means no ON or OFF option was found. When rewriting, anything other than true is
	    /// written as OFF.
	    /// </summary>
	    public bool? ImageOptimize
	    {
	        get { return this.imageOptimize; }
	        set { this.imageOptimize = value; }
	    }
        // プリントチケット情報
	    private PrintTicket ticket;
	    /// <summary>
	    /// UpdatePrintTicket replaces the ticket with a new instance, so a reference fetched
	    /// earlier does not reflect the update.
	    /// </summary>
	    public PrintTicket Ticket
	    {
	        get { return this.ticket; }
	    }

        #region 2010.09.21 復刻ポーティング
        //ここから2010.09.21
        private bool landscape;
        /// <summary>ドキュメントの向きを横向きにするかどうかを取得・設定します</summary>
        public bool Landscape
        {
            get { return this.landscape; }
            set { this.landscape = value; }
        }
        private bool duplex;
        /// <summary>両面印刷をするかどうかを取得・設定します</summary>
        public bool Duplex
        {
            get { return this.duplex; }
            // When Duplex is true, the edge used for two-sided printing comes from the binding
            // direction parsed from the ticket, not from this flag.
            set { this.duplex = value; }
        }
        private bool highSpeed;
        /// <summary>高速印刷状態にするかどうかを取得・設定します</summary>
        public bool HighSpeed
        {
            get { return this.highSpeed; }
            set { this.highSpeed = value; }
        }
        private bool monochrome;
        /// <summary>モノクロ印刷をさせるかどうかを取得・設定します</summary>
        public bool Monochrome
        {
            get { return this.monochrome; }
            set { this.monochrome = value; }
        }

        private int copyCount;
        /// <summary>印刷部数を取得・設定します</summary>
        public int CopyCount
        {
            // The value is passed to the ticket as given when updating. An unset ticket copy count
            // reads as 1.
            get { return this.copyCount; }
            set { this.copyCount = value; }
        }
        private bool reverse;
        /// <summary>1ページ目が下になるように印刷するかどうかを取得・設定します</summary>
        public bool Reverse
        {
            get { return this.reverse; }
            set { this.reverse = value; }
        }
        private bool unitCopy;
        /// <summary>単位で印刷するかどうかを取得・設定します</summary>
        public bool UnitCopy
        {
            get { return this.unitCopy; }
            set { this.unitCopy = value; }
        }
        // 短辺綴じ・長辺綴じの状態
        private bool longJobBind;

        //ここまで2010.09.21
        #endregion

        #region 印刷チケットの取扱い
	    private string prefixPsk = string.Empty;
	    /// <summary>
	    /// This is the prefix the ticket binds to the driver's own namespace. Feature and option
	    /// names read from the XML are compared or trimmed using its length.
	    /// </summary>
	    private string prefixCanon = string.Empty;
	    /// <summary>
	    /// Despite its name, this holds the Print Schema framework namespace URI, which is passed
	    /// to every GetElementsByTagName call.
	    /// </summary>
	    private string prefixSchema = string.Empty;
	    /// <summary>
	    /// The prefix bound to the framework namespace. UpdatePrintTicket uses it to recognise
	    /// Option start tags.
	    /// </summary>
	    private string prefixPsf = string.Empty;
        #endregion
        #endregion


        //ここから2010.09.21
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ticket">PrintTicket</param>
        public PrintTicketXmlManager(PrintTicket ticket, PrintQueue queue)
        {
            this.ticket = ticket;
            this.inputBinName = string.Empty;
            this.mediaPaperName = string.Empty;
            this.imageOptimize = null;
            // This is the binding default taken from the ticket's own duplex edge. analyzeJobBind
            // overrides it only when it finds a recognised binding option.
            this.longJobBind = (ticket.Duplexing == System.Printing.Duplexing.TwoSidedLongEdge);
            //
			//プリンタドライバ独自に拡張したプリントチケット属性を解析するため
            //xmlに変換
            //
            MemoryStream stream = ticket.GetXmlStream();
            // This must run before getMemberInformation and before any UpdatePrintTicket call,
            // because it sets the prefix fields that both the lookups and the rewrite depend on.
            xmlAnalyze(stream, ticket, queue);

            getMemberInformation();
        }
		/// <summary>
		/// XMLを解析します
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="ticket"></param>
		/// <param name="queue"></param>
        private void xmlAnalyze(Stream stream, PrintTicket ticket, PrintQueue queue)
        {
            XmlDocument doc = new XmlDocument();
            // Without a resolver, loading the XML fetches no external resources.
            doc.XmlResolver = null;
			doc.Load( stream );
			//
			// Feature
			//
            prefixSchema = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
			XmlNodeList rootPrintTicket = doc.GetElementsByTagName( "PrintTicket" , this.prefixSchema );

			foreach ( XmlNode node in rootPrintTicket )
			{
				// The names are looked up from each PrintTicket root. If there is more than one
				// root, the last root's prefixes remain. Feature names are qualified names such as
				// prefix:PageMediaSize, so the comparisons below need these prefixes.
				prefixPsf = node.GetPrefixOfNamespace( "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework" );
				prefixCanon = node.GetPrefixOfNamespace( "http://www.selnevel.com/ns/printschema/inkjet/v100" );
				prefixPsk = node.GetPrefixOfNamespace( "http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords" );
			}

			XmlNodeList rootFeature = doc.GetElementsByTagName( "Feature" , this.prefixSchema );

			foreach ( XmlElement feature in rootFeature )
			{
				// A Feature matching none of the four names is skipped. A Feature that appears
				// more than once is analysed again, and its last values win.
				string featureName = feature.Attributes.GetNamedItem( "name" ).Value ;

				//用紙サイズ
				if ( featureName == this.prefixPsk + ":PageMediaSize" )
				{
					analyzePageMediaSize( feature ) ;
				}
				//給紙装置
				else if ( featureName == this.prefixPsk + ":JobInputBin" )
				{
					analyzeInputBin( feature ) ;
				}
				//高画質設定
				else if ( featureName == this.prefixCanon + ":PageImageOptimizer" )
				{
					analyzeImageOptimize( feature ) ;
				}
                //綴じ方向
                else if (featureName == this.prefixPsk + ":JobBindAllDocuments")
                {
                    // This can rewrite prefixCanon and prefixPsk from the printer's capabilities,
                    // which affects any features after it in this loop and the later rewrite.
                    analyzeJobBind(feature, ticket, queue);
                }
            }
        }

        /// <summary>
        /// Typed properties that are unset fall back to defaults: duplex becomes true, copyCount
        /// becomes 1, and every other flag becomes false.
        /// </summary>
        private void getMemberInformation()
        {
            //landscape
            if (this.ticket.PageOrientation != null)
            {
                if (this.ticket.PageOrientation == System.Printing.PageOrientation.Landscape)
                {
                    this.landscape = true;
                }
                else
                {
                    this.landscape = false;
                }
            }
            else
            {
                this.landscape = false;
            }

            //duplex
            if (this.ticket.Duplexing != null)
            {
                // Any two-sided setting counts as duplex. The long or short edge is kept
                // separately in longJobBind.
                if (this.ticket.Duplexing == System.Printing.Duplexing.OneSided)
                {
                    this.duplex = false;
                }
                else
                {
                    this.duplex = true;
                }
            }
            else
            {
                this.duplex = true;
            }

            //highSpeed
            if (this.ticket.OutputQuality != null)
            {
                // Only Draft counts as high speed. Every other quality maps to false.
                if (this.ticket.OutputQuality == System.Printing.OutputQuality.Draft)
                {
                    this.highSpeed = true;
                }
                else
                {
                    this.highSpeed = false;
                }
            }
            else
            {
                this.highSpeed = false;
            }

            //monochrome
            if (this.ticket.OutputColor != null)
            {
                if (this.ticket.OutputColor == System.Printing.OutputColor.Monochrome)
                {
                    this.monochrome = true;
                }
                else
                {
                    this.monochrome = false;
                }
            }
            else
            {
                this.monochrome = false;
            }

            //copyCount
            if (this.ticket.CopyCount != null)
            {
                this.copyCount = this.ticket.CopyCount.Value;
            }
            else
            {
                this.copyCount = 1;
            }

            //reverse
            if (this.ticket.PageOrder != null)
            {
                if (this.ticket.PageOrder == System.Printing.PageOrder.Reverse)
                {
                    this.reverse = true;
                }
                else
                {
                    this.reverse = false;
                }
            }
            else
            {
                this.reverse = false;
            }

            //unitCopy
            if (this.ticket.Collation != null)
            {
                if (this.ticket.Collation == System.Printing.Collation.Collated)
                {
                    this.unitCopy = true;
                }
                else
                {
                    this.unitCopy = false;
                }
            }
            else
            {
                this.unitCopy = false;
            }
        }

        /// <summary>
        /// 用紙サイズの情報をプリントチケットから取得します。
        /// </summary>
        /// <param name="rootElement">ドキュメント内のすべてのタグ</param>
        private void analyzePageMediaSize(XmlElement rootElement)
        {
			// The last Option carrying a name wins. The name keeps its prefix, so it is written
			// back unchanged during the rewrite.
			XmlNodeList rootElementChild = rootElement.GetElementsByTagName( "Option" , this.prefixSchema );
			MediaSizeInformation papSize = new MediaSizeInformation();
			foreach ( XmlElement option in rootElementChild )
			{
				if ( option.HasAttribute( "name" ) )
				{
					mediaPaperName = option.Attributes.GetNamedItem( "name" ).Value ;
				}
			}
        }

		/// <summary>
		/// 給紙トレイの情報を、プリントチケットから取得します。
		/// </summary>
		/// <param name="rootElement">ドキュメント内のすべてのタグ</param>
		private void analyzeInputBin( XmlElement rootElement )
		{
			XmlNodeList rootElementChild = rootElement.GetElementsByTagName( "Option" , this.prefixSchema );
			foreach ( XmlElement option in rootElementChild )
			{
				// The last Option wins, with its prefix kept.
				inputBinName = option.Attributes.GetNamedItem( "name" ).Value ;
			}
		}

		/// <summary>
		/// 高画質設定の情報を、プリントチケットから取得します。
		/// </summary>
		/// <param name="rootElement">ドキュメント内のすべてのタグ</param>
		private void analyzeImageOptimize( XmlElement rootElement )
		{
			XmlNodeList rootElementChild = rootElement.GetElementsByTagName( "Option" , this.prefixSchema );
			foreach ( XmlElement option in rootElementChild )
			{
				string optionName = option.Attributes.GetNamedItem( "name" ).Value;
				// This strips the driver prefix and its colon. For example, with prefixCanon
				// "ns0000", "ns0000:ON" loses 7 characters and becomes "ON". Any other value
				// leaves imageOptimize unchanged.
				optionName = optionName.Remove( 0 , this.prefixCanon.Length + 1 ) ;

				if ( optionName == "OFF" )
				{
					this.imageOptimize = false ;
				}
				else if ( optionName == "ON" )
				{
					this.imageOptimize = true ;
				}
			}
		}

        /// <summary>
        /// 綴じ方向の情報を、プリントチケットから取得します。
        /// </summary>
        /// <param name="rootElement">ドキュメント内のすべてのタグ</param>
        private void analyzeJobBind(XmlElement rootElement, PrintTicket ticket, PrintQueue queue)
        {
            XmlNodeList rootElementChild = rootElement.GetElementsByTagName("Option", prefixSchema);
            foreach (XmlElement option in rootElementChild)
            {
                string optionName = option.Attributes.GetNamedItem("name").Value;
                // The option name is trimmed by the driver prefix length, even though the feature
                // itself is named with the keywords prefix.
                optionName = optionName.Remove(0, prefixCanon.Length + 1);

                // Both long-side positions mean long-edge binding, and both short-side positions
                // mean short-edge binding.
                if (optionName == "Longside_Left_or_Top")
                {
                    longJobBind = true;
                }
                else if (optionName == "Longside_Right_or_Bottom")
                {
                    longJobBind = true;
                }
                else if (optionName == "Shortside_Left_or_Top")
                {
                    longJobBind = false;
                }
                else if (optionName == "Shortside_Right_or_Bottom")
                {
                    longJobBind = false;
                }
                else if (optionName == "None")
                {
                    XmlDocument printCapabilitiesXmlDocument = new XmlDocument();
                    printCapabilitiesXmlDocument.XmlResolver = null;
                    printCapabilitiesXmlDocument.Load(queue.GetPrintCapabilitiesAsXml(ticket));
                    this.prefixSchema = "http://schemas.microsoft.com/windows/2003/08/printing/printschemaframework";
                    XmlNodeList rootPrintCapabilities = printCapabilitiesXmlDocument.GetElementsByTagName("PrintCapabilities", this.prefixSchema);
                    foreach (XmlNode node in rootPrintCapabilities)
                    {
                        // These assignments replace the fields set from the ticket. The new
                        // prefixes stay in effect for the rest of parsing and for
                        // UpdatePrintTicket.
                        this.prefixCanon = node.GetPrefixOfNamespace("http://www.selnevel.com/ns/printschema/inkjet/v100");
                        this.prefixPsk = node.GetPrefixOfNamespace("http://schemas.microsoft.com/windows/2003/08/printing/printschemakeywords");
                    }
                    XmlNodeList rootFeature = printCapabilitiesXmlDocument.GetElementsByTagName("Feature", this.prefixSchema);
                    foreach (XmlElement feature in rootFeature)
                    {
                        string featureName = feature.Attributes.GetNamedItem("name").Value;
                        if (featureName == this.prefixPsk + ":JobBindAllDocuments")
                        {
                            XmlNodeList rootFeatureChild = feature.GetElementsByTagName("Option", this.prefixSchema);
                            foreach (XmlElement options in rootFeatureChild)
                            {
                                string optionsName = options.Attributes.GetNamedItem("name").Value;
                                optionsName = optionsName.Remove(0, prefixCanon.Length + 1);
                                if (optionsName == "None")
                                {
                                    XmlNodeList rootOptions = options.GetElementsByTagName("ScoredProperty", this.prefixSchema);
                                    foreach (XmlElement scoredProperty in rootOptions)
                                    {
                                        string rootOptionsName = scoredProperty.Attributes.GetNamedItem("name").Value;
                                        rootOptionsName = rootOptionsName.Remove(0, prefixCanon.Length + 1);
                                        if (rootOptionsName == "BindingState")
                                        {
                                            // The ScoredProperty's first child is expected to be
                                            // an element whose first child is the text being
                                            // compared. If that element is empty, the current
                                            // longJobBind is kept.
                                            System.Xml.XmlNode childNode = scoredProperty.FirstChild;
                                            if (childNode.HasChildNodes == true)
                                            {
                                                System.Xml.XmlText val = (System.Xml.XmlText)childNode.FirstChild;
                                                if (val.Value == "Longside_Left_or_Top")
                                                {
                                                    longJobBind = true;
                                                }
                                                else if (val.Value == "Longside_Right_or_Bottom")
                                                {
                                                    longJobBind = true;
                                                }
                                                else if (val.Value == "Shortside_Left_or_Top")
                                                {
                                                    longJobBind = false;
                                                }
                                                else if (val.Value == "Shortside_Right_or_Bottom")
                                                {
                                                    longJobBind = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
		/// <summary>
		/// プリントチケットのXMLデータを更新します。
		/// </summary>
		/// <param name="supportMediaSize"></param>
		public void UpdatePrintTicket( MediaSizeInformation[] supportMediaSize )
		{
			//Stream目にする処理
			string preTagName = null;
			// The ticket XML is copied in a single read pass, with values replaced on the way.
			// attributeNames remembers, at each attribute depth, the last name attribute seen
			// there. This is how nested nodes learn which Feature and ScoredProperty they sit in.
			MemoryStream resultStream = this.ticket.GetXmlStream();
			MemoryStream targetStream = new MemoryStream();

			// Streamを使って読み書き
			XmlReader xr = XmlReader.Create( resultStream );
			XmlWriter writer = XmlWriter.Create( targetStream );

			List<string> attributeNames = new List<string>();

			// Depth indices are as follows. The root is 0 and a Feature is 1, so its name
			// attribute sits at index 2. An Option is 2 with its name at 3, a ScoredProperty's
			// name is at 4, and the text inside its Value is at 5.
			while ( xr.Read() )
			{
				// 自己終端タグか事前に取得
				bool bEmpty = xr.IsEmptyElement;

				// Depth rises by at most one per node, so adding one slot per read keeps an entry
				// at Depth + 1 for the name this element may carry.
				if ( attributeNames.Count <= xr.Depth + 1 )
				{
					attributeNames.Add( null );
				}
				switch ( xr.NodeType )
				{
					case XmlNodeType.Element:
					{
						// 要素がスタートしたときの処理
						preTagName = xr.Name;

						if ( xr.Name.Contains( ":" ) )
						{
							// The element prefix is dropped and only the namespace URI is passed,
							// so the writer chooses the prefix from the declarations in scope.
							string[] rootPsfOption = xr.Name.Split( new char[] { ':' } );

							// 名前空間を指定してタグを書き込む
							writer.WriteStartElement( rootPsfOption[ 1 ] , xr.NamespaceURI );
						}
						else
						{
							// 名前空間を指定してタグを書き込む
							writer.WriteStartElement( xr.Name , xr.NamespaceURI );
						}
						// 属性だったら
						if ( xr.HasAttributes )
						{
                            while ( xr.MoveToNextAttribute() )
							{
                                // A bare default-namespace declaration is not copied. Declarations
                                // of the form xmlns:prefix contain a colon and are written as
                                // prefixed attributes below.
                                if ( xr.Name == "xmlns" )
                                {
                                }
                                else
                                {
                                    string value = xr.Value;
                                    // 要素名を記憶
                                    if (xr.Name == "name")
                                    {
                                        // This replaces the entry for this depth rather than
                                        // appending, so siblings at the same depth overwrite each
                                        // other.
                                        attributeNames.RemoveAt(xr.Depth);
                                        attributeNames.Insert(xr.Depth, xr.Value);
                                    }

                                    // name属性だったらその値を持っておく
                                    if (xr.Depth == 3 && preTagName == prefixPsf + ":Option")
                                    {
                                        if (xr.Name == "name")
                                        {
                                            // 入力トレイ
                                            if (attributeNames[2] == prefixPsk + ":JobInputBin")
                                            {
                                                value = inputBinName;
                                            }
                                                // 用紙サイズ
                                            else if (attributeNames[2] == prefixPsk + ":PageMediaSize")
                                            {
                                                value = mediaPaperName;
                                            }
                                                //高画質設定機能
                                            else if (attributeNames[2] == prefixCanon + ":PageImageOptimizer")
                                            {
                                                // A null ImageOptimize falls into the OFF branch.
                                                if (imageOptimize == true)
                                                {
                                                    value = prefixCanon + ":ON";
                                                }
                                                else
                                                {
                                                    value = prefixCanon + ":OFF";
                                                }
                                            }
                                        }
                                    }
                                    if (xr.Name.Contains(":"))
                                    {
                                        string[] rootPsfOption = xr.Name.Split(new char[] { ':' });
                                        //属性を書き込む
                                        writer.WriteAttributeString(rootPsfOption[0], rootPsfOption[1], null, value);
                                    }
                                    else
                                    {
                                        //属性を書き込む
                                        writer.WriteAttributeString(xr.Name, value);
                                    }
                                }
							}
						}
						// An empty element produces no EndElement node, so it has to be closed
						// here, or the writer's nesting would drift.
						if ( bEmpty )
						{
							// 事前に取得した情報から、自己終端タグだったら EndElementを書き込んで置く
							writer.WriteEndElement();
						}
						break;
					}
					case XmlNodeType.Text:
					{
						string val = xr.Value;
						//getPapertypeの時pageMediaSizeが使われing
						if ( xr.Depth == 5 && attributeNames[ 2 ] == prefixPsk + ":PageMediaSize" )
						{
							if ( attributeNames[ 4 ] == prefixPsk + ":MediaSizeWidth" )
							{
								// The first supported size whose Name equals mediaPaperName
								// supplies the number. If none matches, the original text is
								// written unchanged.
								foreach ( MediaSizeInformation msi in supportMediaSize )
								{
									if ( msi.Name.Equals( mediaPaperName ) )
									{
										val = msi.Width.ToString();
										break;
									}
								}
							}
							else if ( attributeNames[ 4 ] == prefixPsk + ":MediaSizeHeight" )
							{
								foreach ( MediaSizeInformation msi in supportMediaSize )
								{
									if ( msi.Name.Equals( mediaPaperName ) )
									{
										val = msi.Height.ToString();
										break;
									}
								}
							}
						}
						// タグ内のテキストを出力
						writer.WriteString( val );
						break;
					}
					case XmlNodeType.EndElement:
					{
						// 閉じるタグだったら >を書き込む
						writer.WriteEndElement();
						break;
					}
					case XmlNodeType.Attribute:
					{
						break;
					}
					// Whitespace, comments, the XML declaration and other node types are not
					// copied to the output.
					default:
					{
						//---------------- AttributeやCommentなどは省略
						break;
					}
				}
			}

			xr.Close();
			// Closing the writer flushes it into targetStream. Rewinding the stream lets the new
			// PrintTicket read it from the start.
			writer.Close();
			targetStream.Seek( 0 , SeekOrigin.Begin );

			// The typed settings are applied after the ticket is rebuilt from XML, so they take
			// precedence over whatever the XML carried for those properties.
			this.ticket = new PrintTicket( targetStream );

			setMemberInformation();
		}

        private void setMemberInformation()
        {
            bool reverse = false;
            // An existing reversed orientation is kept. Only landscape versus portrait follows the
            // Landscape flag, so a ReversePortrait ticket with Landscape set becomes
            // ReverseLandscape.
            if (this.ticket.PageOrientation == System.Printing.PageOrientation.ReversePortrait
                || this.ticket.PageOrientation == System.Printing.PageOrientation.ReverseLandscape)
            {
                reverse = true;
            }


            if (this.landscape == true)
            {
                if (reverse == true)
                {
                    this.ticket.PageOrientation = System.Printing.PageOrientation.ReverseLandscape;
                }
                else
                {
                    this.ticket.PageOrientation = System.Printing.PageOrientation.Landscape;
                }
            }
            else
            {
                if (reverse == true)
                {
                    this.ticket.PageOrientation = System.Printing.PageOrientation.ReversePortrait;
                }
                else
                {
                    this.ticket.PageOrientation = System.Printing.PageOrientation.Portrait;
                }
            }

            if (this.highSpeed == true)
            {
                this.ticket.OutputQuality = System.Printing.OutputQuality.Draft;
            }
            else
            {
                // With high speed off, only Draft is raised to Normal. A higher quality already in
                // the ticket is left alone.
                if (this.ticket.OutputQuality == System.Printing.OutputQuality.Draft)
                {
                    this.ticket.OutputQuality = System.Printing.OutputQuality.Normal;
                }
            }


            if (this.monochrome == true)
            {
                this.ticket.OutputColor = System.Printing.OutputColor.Monochrome;
            }
            else
            {
                // With monochrome off, only Monochrome is changed back to Color. Other color
                // settings are left as they were.
                if (this.ticket.OutputColor == System.Printing.OutputColor.Monochrome)
                {
                    this.ticket.OutputColor = System.Printing.OutputColor.Color;
                }
            }

            // CopyCount, PageOrder and Collation are always written, so the typed fields replace
            // whatever the ticket had for them.
            this.ticket.CopyCount = this.copyCount;

            if (this.reverse == true)
            {
                this.ticket.PageOrder = System.Printing.PageOrder.Reverse;
            }
            else
            {
                this.ticket.PageOrder = System.Printing.PageOrder.Standard;
            }

            if (this.unitCopy == true)
            {
                this.ticket.Collation = System.Printing.Collation.Collated;
            }
            else
            {
                this.ticket.Collation = System.Printing.Collation.Uncollated;
            }

            if (this.duplex == true)
            {
                // The binding edge picks long-edge or short-edge duplex. When no binding option was
                // found, longJobBind follows the duplex edge of the original ticket.
                if (this.longJobBind == true)
                {
                    this.ticket.Duplexing = System.Printing.Duplexing.TwoSidedLongEdge;
                }
                else
                {
                    this.ticket.Duplexing = System.Printing.Duplexing.TwoSidedShortEdge;
                }
            }
            else
            {
                // One-sided printing is chosen regardless of the binding edge.
                this.ticket.Duplexing = System.Printing.Duplexing.OneSided;
            }

            return;
        }

        //ここまで2010.09.21

    }
}
