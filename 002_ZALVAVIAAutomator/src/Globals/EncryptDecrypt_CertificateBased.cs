using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Common.Logging;

namespace ZALVAVIA.Automator.Globals
{
    public static class EncryptDecrypt_CertificateBased
    {
        public static string X509Certificate_DistinguishedName = "";
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() =>
            {
                return LogManager.GetLogger( typeof (EncryptDecrypt_CertificateBased) );
            });
        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        public static void Encrypt(XmlDocument Doc, XmlNode nodeToEncrypt, X509Certificate2 Cert)
        {
            if (Doc == null)
            {
                throw new ArgumentNullException("Doc");
            }
            if (nodeToEncrypt == null)
            {
                throw new ArgumentNullException("ElementToEncrypt");
            }
            if (Cert == null)
            {
                throw new ArgumentNullException("Cert");
            }

            XmlElement elementToEncrypt = nodeToEncrypt as XmlElement;
            if (elementToEncrypt == null)
            {
                return;
            }

            EncryptedXml eXml = new EncryptedXml();
            var eBytes = eXml.Encrypt(elementToEncrypt, Cert);
            EncryptedXml.ReplaceElement(elementToEncrypt, eBytes, false);
        }

        public static void Encrypt(XmlDocument Doc, string ElementToEncrypt, X509Certificate2 Cert)
        {
            if (Doc == null)
            {
                throw new ArgumentNullException("Doc");
            }
            if (ElementToEncrypt == null)
            {
                throw new ArgumentNullException("ElementToEncrypt");
            }
            if (Cert == null)
            {
                throw new ArgumentNullException("Cert");
            }

            XmlNodeList elementsToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt); 
            if (elementsToEncrypt == null)
            {
                
                return;
            }

            EncryptedXml eXml = new EncryptedXml();
            while (elementsToEncrypt.Count > 0)
            {
                var eBytes = eXml.Encrypt((XmlElement) elementsToEncrypt[0], Cert);
                EncryptedXml.ReplaceElement((XmlElement) elementsToEncrypt[0], eBytes, false);

                //repeat
                elementsToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt);

                if ((elementsToEncrypt == null) || (elementsToEncrypt.Count == 0))
                    break;
            }
        }

        private static void EncryptElementBase(string element, string file, bool isXPath)
        {
            
            //load document
            XmlDocument xDoc = new XmlDocument();
            xDoc.PreserveWhitespace = true;
            xDoc.Load(file);

            X509Certificate2 c = GetCert(X509Certificate_DistinguishedName );
            if ( c == null ) { Logger.Error( @"Certificate not found:" + new FileInfo(file).Name ); return; }

#if DEBUG
            Debug.Print("Checking for node: "+element);
#endif
            if ( isXPath )
                Encrypt(xDoc, xDoc.SelectSingleNode(element), c);
            else
                Encrypt(xDoc, element, c);
            
            xDoc.Save(file);
        }

        private static void EncryptElementBase(string element, XmlDocument xDoc, bool isXPath)
        {
            
            X509Store userCaStore = new X509Store( StoreLocation.CurrentUser );
            userCaStore.Open( OpenFlags.ReadOnly );

            X509Certificate2 c = GetCert(X509Certificate_DistinguishedName);
            if ( c == null ) { Logger.Error( @"Certificate for encryption not found" ); return; }
            userCaStore.Close();
            if (isXPath)
                Encrypt(xDoc, xDoc.SelectSingleNode(element), c);
            else
                Encrypt(xDoc, element, c);
            
        }

        public static void EncryptElement(string elementName, string file)
        {
            EncryptElementBase(elementName, file, false);
        }

        public static void EncryptNode(string xPath, string file)
        {
            EncryptElementBase(xPath, file, true);
        }

        public static void EncryptElement(string elementName, XmlDocument xDoc)
        {
            EncryptElementBase(elementName, xDoc, false);
        }

        public static void EncryptNode(string xPath, XmlDocument xDoc)
        {
            EncryptElementBase(xPath, xDoc, true);
        }


        /// <summary>
        /// Looks up the certificate in the current user store first, then in the local machine store
        /// </summary>
        /// <param name="distinguishedName"></param>
        /// <returns></returns>
        private static X509Certificate2 GetCert(string distinguishedName)
        {
            X509Certificate2 c = GetCert(distinguishedName, StoreLocation.CurrentUser);
            if (c == null) c = GetCert(distinguishedName, StoreLocation.LocalMachine);
            return (c);
        }

        private static X509Certificate2 GetCert(string distinguishedName, StoreLocation loc)
        {
            X509Store userCaStore = new X509Store(loc);
            userCaStore.Open(OpenFlags.ReadOnly);

            X509Certificate2Collection certificatesInStore = userCaStore.Certificates;
            X509Certificate2 foundCertificate = null;

            foreach (X509Certificate2 c in certificatesInStore)
            {
                if ( c.Subject.Equals(distinguishedName) )
                {
                    foundCertificate = c;
                    break;
                }
            }

            userCaStore.Close();

            return (foundCertificate);
        }
    }
}
