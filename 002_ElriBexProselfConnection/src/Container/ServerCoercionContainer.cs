/*
 * Holds server-side default and forced settings for web publishing, read once from a WebDAV
 * property response. CreateFromXml walks the children of the first DAV:prop element and stores
 * each known property by local name. Unknown properties are ignored, and missing ones keep the
 * field's initial value. After parsing, DefaultDownloadCountFlg is the only writable property, and
 * ProselfVersion is a public field that this parser never sets.
 */
using System;
using System.Xml;

namespace ElriBex.Proself.Connection.Container
{
    /// <summary>
    /// サーバ側のDefault値/強制動作パラメータ保持クラス
    /// </summary>
    public class ServerCoercionContainer
    {
        private bool defaultDownloadCountFlg;
        private int defaultDownloadCount;
        private string defaultWebpubExpire = "";
        private bool defaultWebpubExpireFlg;
        private bool defaultWebpubPasswordFlg;
        private bool defaultSendMailAfterDownload;
        private bool defaultWebpubMailAuthUse;
        /// <summary>
        /// Starts true, so a response without system_default_public_mailauth_webpub_onymous reports
        /// true. A response that sends it with any text other than "1" reports false.
        /// </summary>
        private bool defaultWebpubMailAuthOnymous = true;
        private bool coercionDownloadCountFlg;
        private bool coercionPublicExpire;
        private string coercionPublicExpireDay = "";
        private bool coercionWebPubPassword;
        private bool hideWebPubPassword;
        private bool coercionSendMailAfterDownload;
        private bool defaultWebPubSubFolNotVisible;
        private bool coercionWebPubSubFolNotVisibile;
        private bool defaultDeliveryFileNotVisible;
        private bool coercionDeliveryFileNotVisible;

        /// <summary>
        /// The only writable property, so a caller can override this one server default after
        /// parsing.
        /// </summary>
        public bool DefaultDownloadCountFlg { 
            set { this.defaultDownloadCountFlg = value; } 
            get { return this.defaultDownloadCountFlg; } 
        }
        public int DefaultDownloadCount { get { return this.defaultDownloadCount; } }
        public bool DefaultWebpubExpireFlg { get { return this.defaultWebpubExpireFlg; } }
        public string DefaultWebpubExpire { get { return this.defaultWebpubExpire; } }
        public bool DefaultWebpubPasswordFlg { get { return this.defaultWebpubPasswordFlg; } }
        public bool DefaultSendMailAfterDownload { get { return this.defaultSendMailAfterDownload; } }
        public bool DefaultWebpubMailAuthUse { get { return this.defaultWebpubMailAuthUse; } }
        public bool DefaultWebpubMailAuthOnymous { get { return this.defaultWebpubMailAuthOnymous; } }
        public bool CoercionDownloadCountFlg { get { return this.coercionDownloadCountFlg; } }
        public bool CoercionPublicExpire { get { return this.coercionPublicExpire; } }
        public string CoercionPublicExpireDay { get { return this.coercionPublicExpireDay; } }
        public bool CoercionWebPubPassword { get { return this.coercionWebPubPassword; } }
        public bool HideWebPubPassword { get { return this.hideWebPubPassword; } }
        public bool CoercionSendMailAfterDownload { get { return this.coercionSendMailAfterDownload; } }
        public bool DefaultWebPubSubFolNotVisible { get { return this.defaultWebPubSubFolNotVisible; } }
        public bool CoercionWebPubSubFolNotVisbile { get { return this.coercionWebPubSubFolNotVisibile; } }
        public bool DefaultDeliveryFileNotVisible { get { return this.defaultDeliveryFileNotVisible; } }
        public bool CoercionDeliveryFileNotVisible { get { return this.coercionDeliveryFileNotVisible; } }

        /// <summary>
        /// CreateFromXml does not assign this field, so it stays null unless a caller sets it.
        /// </summary>
        public Version ProselfVersion;

        /// <summary>
        /// Returns null when the document has no prop element in the DAV: namespace. Only the first
        /// such element is read, so properties under later prop elements are ignored.
        /// </summary>
        public static ServerCoercionContainer CreateFromXml(XmlDocument xml)
        {
            ServerCoercionContainer scc = new ServerCoercionContainer();
            
            XmlNodeList xnl = xml.GetElementsByTagName("prop", "DAV:");
            if (xnl == null || xnl.Count < 1)
            {
                return null;
            }

            foreach (XmlNode node in xnl[0].ChildNodes)
            {
                switch (node.LocalName)
                {
                    case "system_default_deleteafterdownloadflg":
                        // Flags parsed this way are true only for the exact text "1"; "true", " 1"
                        // or an empty element all give false.
                        scc.defaultDownloadCountFlg = node.InnerText == "1";
                        break;
                    case "system_default_deleteafterdownload":
                        // Non-numeric text such as "abc", or an overflowing value such as
                        // "99999999999", makes int.Parse throw. The exception is swallowed, and
                        // the count keeps its earlier value, 0 for a new instance.
                        try {
                            scc.defaultDownloadCount = int.Parse(node.InnerText);
                        }
                        catch {}
                        break;
                    case "system_default_webpubexpireflg":
                        scc.defaultWebpubExpireFlg = node.InnerText == "1";
                        break;
                    case "system_default_webpubexpiredays":
                        // Expiry days are kept as raw text and not parsed, so "30" and "" both
                        // pass through unchanged.
                        scc.defaultWebpubExpire = node.InnerText;
                        break;
                    case "system_default_usewebpubpassword":
                        scc.defaultWebpubPasswordFlg = node.InnerText == "1";
                        break;
                    case "system_default_sendmailafterdownload":
                        scc.defaultSendMailAfterDownload = node.InnerText == "1";
                        break;
                    case "system_default_public_mailauth_webpub_use":
                        scc.defaultWebpubMailAuthUse = node.InnerText == "1";
                        break;
                    case "system_default_public_mailauth_webpub_onymous":
                        scc.defaultWebpubMailAuthOnymous = node.InnerText == "1";
                        break;
                    case "system_deleteafterdownload":
                        scc.coercionDownloadCountFlg = node.InnerText == "1";
                        break;
                    case "system_publicexpire":
                        scc.coercionPublicExpire = node.InnerText == "1";
                        break;
                    case "system_webpubexpiredays":
                        scc.coercionPublicExpireDay = node.InnerText;
                        break;
                    case "system_usewebpubpassword":
                        scc.coercionWebPubPassword = node.InnerText == "1";
                        break;
                    case "system_webpubpassword_hidden":
                        scc.hideWebPubPassword = node.InnerText == "1";
                        break;
                    case "system_sendmailafterdownload":
                        scc.coercionSendMailAfterDownload = node.InnerText == "1";
                        break;
                    case "system_webpubsubfoldernotvisible":
                        scc.coercionWebPubSubFolNotVisibile = node.InnerText == "1";
                        break;
                    case "system_default_webpubsubfoldernotvisible":
                        // Unlike the other flags, this one is false only for "0". An element with
                        // "1", "" or any other text gives true, while an absent element leaves it
                        // false.
                        scc.defaultWebPubSubFolNotVisible = (node.InnerText != "0");
                        break;
                    case "system_deliveryfilenotvisible":
                        scc.coercionDeliveryFileNotVisible = node.InnerText == "1";
                        break;
                    case "system_default_deliveryfilenotvisible":
                        scc.defaultDeliveryFileNotVisible = node.InnerText == "1";
                        break;
                }
            }
            
            return scc;
        }
    }
}
