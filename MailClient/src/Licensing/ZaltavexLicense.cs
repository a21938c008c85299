/*
 * Parses a license XML document once, in the constructor, and exposes the expiry period, creation
 * date and product ID read from it, along with the raw XML as given. Expired combines the creation
 * date and the expiry period and compares the result with the current local time.
 */
using System;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Globalization;

namespace MailClient.Licensing
{
    public class ZaltavexLicense
    {
        private string licenseXML;

        public string LicenseXML
        {
            get { return licenseXML; }
        }
        private int expiresAfter;

        public int ExpiresAfter
        {
            get { return expiresAfter; }
        }
        private string hwGuid;

        public string HwGuid
        {
            get { return hwGuid; }
        }
        private DateTime licenseReleaseDate;

        public DateTime LicenseReleaseDate
        {
            get { return licenseReleaseDate; }
        }
        private string productId;

        public string ProductId
        {
            get { return productId; }
        }

        public ZaltavexLicense(string licenseXML)
        {
            this.licenseXML = licenseXML;

            XmlDocument licDoc = new XmlDocument();
            // A null XmlResolver keeps the document from resolving external entities or DTDs while
            // it loads.
            licDoc.XmlResolver = null;
            XmlNamespaceManager nsMan = new XmlNamespaceManager(licDoc.NameTable);
            nsMan.AddNamespace("ic", "zaltavex:license:client");
            licDoc.Load(new StringReader(licenseXML));

            // Selects the item in the CLIENTS group whose product code is DESKTOP; if there is no
            // such item the node is null, and the next line throws.
            XmlNode clientLicItem = licDoc.SelectSingleNode("/licenseinfo/info/ic:license/ic:group[@groupid=\"CLIENTS\"]/ic:item[ic:productcode=\"DESKTOP\"]", nsMan);
            expiresAfter = int.Parse(clientLicItem.SelectSingleNode("ic:expiresafter", nsMan).InnerText);
            // The createdate attribute must be exactly yyyy-MM-dd, or ParseExact throws
            // FormatException; the parsed value has no time part, so it falls at midnight.
            licenseReleaseDate = DateTime.ParseExact(licDoc.SelectSingleNode("/licenseinfo/info/ic:license/@createdate", nsMan).Value, "yyyy-MM-dd",
                CultureInfo.InvariantCulture);

            productId = clientLicItem.SelectSingleNode("ic:productid", nsMan).InnerText;
        }

        /// <summary>
        /// Returns information whether this license has expired
        /// </summary>
        public bool Expired
        {
            get
            {
                // With expiresafter 30, the license counts as expired from 30 days after midnight
                // of the creation date, measured in local time.
                return this.licenseReleaseDate.AddDays(this.expiresAfter) < DateTime.Now;
            }
        }

    }
}
