using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security;
using System.Xml;
using System.Net.Mail;
using System.Runtime.InteropServices;

using ZALVAVIA.Automator;
using ZALVAVIA.Automator.Globals;
using System.Resources;
using System.Globalization;
using System.Linq;
using Common.Logging;
using System.Text;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Net.Http.Headers;
using System.ServiceModel;

namespace ZALVAVIA.Automator.Globals
{
    /// <summary>
    /// Encrypts or decrypts XML elements in place as XML Encryption EncryptedData. The key material
    /// always comes from KeyContainerXml, or from an explicitly passed key in the SingleKey
    /// methods.
    /// </summary>
    public static class EncryptDecrypt_KeyBased
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(EncryptDecrypt_KeyBased)));

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        /// <summary> RSA: Struktur des Geheimkontrollelementes </summary>
        public static SecureString KeyContainerXml = new SecureString();

        /// <summary> Verschluesselt einen Text mit dem angegebenen Element aus dem Geheimkontrollelement </summary>
        public static void Encrypt_RSA(XmlDocument xDoc, string elementToEncrypt, string keyName, bool useXPath = false)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Parameter xDoc must not be null");
            if (elementToEncrypt == null)
                throw new ArgumentNullException("Parameter elementToEncrypt must not be null");

            try
            {
                XmlNodeList elementsToEncrypt = null;
                if (useXPath)
                    elementsToEncrypt = xDoc.SelectNodes(elementToEncrypt);
                else
                    elementsToEncrypt = xDoc.GetElementsByTagName(elementToEncrypt);

                if (elementsToEncrypt == null)
                    return;

                // Create the container for the new key which is valid only in this session
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = Guid.NewGuid().ToString() });
                // KeyContainerXml must hold an RSA key in FromXmlString format at this point.
                // Decrypt_RSA, by contrast, reads the same string as a document containing
                // RSAKeyValue elements.
                rsaKey.FromXmlString(EncryptDecrypt_KeyBased.SecureStringToString(EncryptDecrypt_KeyBased.KeyContainerXml));

                #region ### LOOP ###

                // Encrypt XmlElements
                RijndaelManaged aesKey = new RijndaelManaged();
                // This key is generated once per call and wrapped again for every element. It is
                // 256 bits to match the XmlEncAES256Url method declared on each EncryptedData.
                aesKey.KeySize = 256;
                // Each pass replaces the first match, so the list is queried again after every
                // replacement and the next match is always at index 0.
                while (elementsToEncrypt.Count > 0) // elementsToEncrypt[0] has changed because the element will be replaced with EncryptedData
                {
                    //Use Key to encrypt with a fresh IV for every element
                    //Source element permitted ONLY XmlElement
                    aesKey.GenerateIV();
                    EncryptedXml encryptedXml = new EncryptedXml();
                    // Passing false encrypts the whole element, tags included, and the fresh IV
                    // ends up in front of the cipher bytes.
                    byte[] _res = encryptedXml.EncryptData(elementsToEncrypt[0] as XmlElement, (SymmetricAlgorithm)aesKey, false);

                    //Create an EncryptedData object and populate it.
                    EncryptedData encryptedData = new EncryptedData();
                    encryptedData.Type = EncryptedXml.XmlEncElementUrl;
                    // Adding a GUID keeps every Id unique, so each DataReference "#Id" points to
                    // exactly one EncryptedData even when many elements share a name.
                    encryptedData.Id = elementToEncrypt + Guid.NewGuid().ToString();
                    encryptedData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url); // for encryption

                    //Add a new EncryptedKey to the encryption data
                    EncryptedKey encryptedKey = new EncryptedKey();

                    // Passing false selects PKCS#1 v1.5 padding, which must stay paired with the
                    // XmlEncRSA15Url method declared below.
                    byte[] _encryptedKey = EncryptedXml.EncryptKey(aesKey.Key, rsaKey, false);
                    encryptedKey.CipherData = new CipherData(_encryptedKey);
                    encryptedKey.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                    DataReference dataReference = new DataReference();
                    dataReference.Uri = "#" + encryptedData.Id;
                    encryptedKey.AddReference(dataReference);

                    encryptedData.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));

                    KeyInfoName keyInfoName = new KeyInfoName();
                    // Decrypt_RSA_SingleKey applies the same fallback name. DecryptDocument finds
                    // the RSA key only by this name, so both sides must agree.
                    keyInfoName.Value = String.IsNullOrEmpty(keyName) ? "jw_ev5_key" : keyName;
                    encryptedKey.KeyInfo.AddClause(keyInfoName);

                    //Add the encrypted data value to the encryption data
                    encryptedData.CipherData.CipherValue = _res;
                    try
                    {
                        //Replace elementToEncrypt by EncryptedData element
                        EncryptedXml.ReplaceElement(elementsToEncrypt[0] as XmlElement, encryptedData, false);
                    }
                    catch
                    {
                        // we will iterate and there will be an Null-exeption
                    }

                    //Takes the next one
                    if (useXPath)
                        elementsToEncrypt = xDoc.SelectNodes(elementToEncrypt);
                    else
                        elementsToEncrypt = xDoc.GetElementsByTagName(elementToEncrypt);

                    // The loop ends once no element matches any more.
                    if (elementsToEncrypt == null || elementsToEncrypt.Count == 0)
                        break;

                } // end while
                #endregion

                //Remove the key
                rsaKey.PersistKeyInCsp = false;
                // PersistKeyInCsp is set to false first, so Clear also removes the GUID-named key
                // container instead of leaving it in the store. This only runs when encryption
                // succeeds.
                rsaKey.Clear();
                aesKey.Clear();
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message, exc);
                throw exc;    //redirect the exception
            }
        } // Encrypt_RSA


        /// <summary> Entschlüsselt einen Text aus dem Geheimkontrollelement </summary>
        public static void Decrypt_RSA(XmlDocument xDoc, string keyName = null)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Decrypt_RSA: xDoc Parameter must not be null!");

            XmlDocument xmlKey = new XmlDocument();
            // The key store must be XML. Each RSAKeyValue is tried in document order, and the
            // first key that decrypts the document wins.
            xmlKey.LoadXml(EncryptDecrypt_KeyBased.SecureStringToString(EncryptDecrypt_KeyBased.KeyContainerXml));

            bool bKeyFound = false;
            var nodes = xmlKey.SelectNodes("//RSAKeyValue");

            //Source element permitted ONLY XmlElement
            foreach (XmlNode node in nodes)
            {
                if (!String.IsNullOrEmpty(node.OuterXml))
                {
                    try
                    {
                        // Without an explicit keyName, the id attribute of the RSAKeyValue's
                        // parent is used as the key name. A parent without id throws here and is
                        // skipped like a wrong key.
                        Decrypt_RSA_SingleKey(xDoc, keyName ?? node.ParentNode.Attributes["id"].Value, EncryptDecrypt_KeyBased.StringToSecureString(node.OuterXml));
                        bKeyFound = true;
                        break;
                    }
                    catch
                    {
                        //do nothing, it only wrong key
                    }
                } // end if
            } // end of for each

            // Also thrown when the store contains no RSAKeyValue at all.
            if (!bKeyFound)
                throw new Exception("RSA101"); //Encrypted NOT correctly: Nor the configured key nor any other alternate key is able to decrypt the encrypt content.
        } // Decrypt_RSA


        /// <summary> Entschlüsselt einen Text aus dem Geheimkontrollelement </summary>
        public static void Decrypt_RSA_SingleKey(XmlDocument xDoc, string keyName, SecureString theKey)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Decrypt: xDoc Parameter must not be null!");
            if (theKey == null)
                throw new ArgumentNullException("Decrypt: key Parameter must not be null!");

            try
            {
                //Get the elementToEncrypt from the Container
                RSACryptoServiceProvider rsaKey = new RSACryptoServiceProvider(new CspParameters() { KeyContainerName = Guid.NewGuid().ToString() });
                rsaKey.FromXmlString(EncryptDecrypt_KeyBased.SecureStringToString(theKey));

                EncryptedXml encryptedXml = new EncryptedXml(xDoc);
                // The RSA key must contain the private part. The name must match the KeyInfoName
                // written by Encrypt_RSA.
                encryptedXml.AddKeyNameMapping(String.IsNullOrEmpty(keyName) ? "jw_ev5_key" : keyName, rsaKey);

                // Decrypts every EncryptedData element in the document in place.
                encryptedXml.DecryptDocument();
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message, exc);
                throw;    //redirect the exception
            }
        }


        /// <summary> Verschluesselt einen Text mit dem angegebenen Element aus der Konfiguartion </summary>
        public static void Encrypt_AES(XmlDocument xDoc, string elementToEncrypt, bool useXPath = false)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Parameter xDoc must not be null");
            if (elementToEncrypt == null)
                throw new ArgumentNullException("Parameter elementToEncrypt must not be null");

            try
            {
                XmlNodeList elementsToEncrypt = null;
                if (useXPath)
                    elementsToEncrypt = xDoc.SelectNodes(elementToEncrypt);
                else
                    elementsToEncrypt = xDoc.GetElementsByTagName(elementToEncrypt);

                if (elementsToEncrypt == null)
                    return;

                // Create the container for the new key which is valid only in this session
                AesCryptoServiceProvider aesKey = new AesCryptoServiceProvider();
                // The salt is fixed, so the same key text always derives the same AES key.
                // Decrypt_AES_SingleKey uses the identical salt, and both must change together.
                byte[] salt = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");

                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(EncryptDecrypt_KeyBased.SecureStringToString(EncryptDecrypt_KeyBased.KeyContainerXml), salt);

                aesKey.Padding = PaddingMode.ISO10126;
                // The order of the GetBytes calls matters. The first 16 bytes (128-bit block / 8)
                // go to the IV and the next 32 bytes (256-bit key / 8) form the key. Decryption
                // must take them in the same order to reach the same key.
                aesKey.IV = key.GetBytes(aesKey.BlockSize / 8);
                aesKey.Key = key.GetBytes(aesKey.KeySize / 8);

                #region ### LOOP ###

                // Encrypt XmlElements
                while (elementsToEncrypt.Count > 0) // elementsToEncrypt[0] has changed because the element will be replaced with EncryptedData
                {
                    //Use Key to encrypt with a fresh IV for every element; the IV is stored in front of the cipher value
                    //Source element permitted ONLY XmlElement
                    aesKey.GenerateIV();
                    EncryptedXml encryptedXml = new EncryptedXml();
                    byte[] _res = encryptedXml.EncryptData(elementsToEncrypt[0] as XmlElement, (SymmetricAlgorithm)aesKey, false);

                    //Create an EncryptedData object and populate it.
                    EncryptedData encryptedData = new EncryptedData();
                    encryptedData.Type = EncryptedXml.XmlEncElementUrl;
                    // No KeyInfo is written, so the reader must already know the key, as
                    // Decrypt_AES_SingleKey does.
                    encryptedData.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url); // for encryption

                    //Add the encrypted data value to the encryption data
                    encryptedData.CipherData.CipherValue = _res;
                    try
                    {
                        //Replace elementToEncrypt by EncryptedData element
                        EncryptedXml.ReplaceElement(elementsToEncrypt[0] as XmlElement, encryptedData, false);
                    }
                    catch
                    {
                        // we will iterate and there will be an Null-exeption
                    }

                    //Takes the next one
                    if (useXPath)
                    {
                        elementsToEncrypt = xDoc.SelectNodes(elementToEncrypt);
                        if (elementsToEncrypt.Count == 0)
                            break;
                    }
                    else
                    {
                        elementsToEncrypt = xDoc.GetElementsByTagName(elementToEncrypt);
                        if (elementsToEncrypt == null || elementsToEncrypt.Count == 0)
                            break;
                    }
                } // end while
                #endregion
            }
            catch (System.IO.IOException exc)
            {
                // Only IOException is logged here. Other exceptions reach the caller without being
                // logged.
                Logger.Error(exc.Message, exc);
                throw;    //redirect the exception
            }
        } // Encrypt


        /// <summary> Entschlüsselt einen Text aus der Konfiguration </summary>
        public static void Decrypt_AES(XmlDocument xDoc)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Decrypt_AES: xDoc Parameter must not be null!");

            XmlDocument xmlKey = new XmlDocument();
            String sKeyCan = EncryptDecrypt_KeyBased.SecureStringToString(EncryptDecrypt_KeyBased.KeyContainerXml);
            bool bKeyFound = false;
            // A value beginning exactly with "<keys>" (case-sensitive, no leading whitespace) is a
            // key list. Any other value is used as a single password.
            if (sKeyCan.StartsWith("<keys>"))
            {

                xmlKey.LoadXml(sKeyCan);

                var nodes = xmlKey.SelectNodes("//AESKeyValue");

                //Source element permitted ONLY XmlElement
                foreach (XmlNode node in nodes)
                {
                    if (!String.IsNullOrEmpty(node.OuterXml))
                    {
                        try
                        {
                            // The inner text of each AESKeyValue is the password that is fed into
                            // key derivation.
                            Decrypt_AES_SingleKey(xDoc, EncryptDecrypt_KeyBased.StringToSecureString(node.InnerText));
                            bKeyFound = true;
                            break;
                        }
                        catch
                        {
                            // possibly not the correct key - continue testing alternate keys
                        }
                    } // end if
                } // end of for each
            }
            else
            {
                try
                {
                    Decrypt_AES_SingleKey(xDoc, EncryptDecrypt_KeyBased.StringToSecureString(sKeyCan));
                    bKeyFound = true;
                }
                catch
                {
                    // possibly not the correct key
                }
            }

            // Also thrown when the key list contains no AESKeyValue.
            if (!bKeyFound)
                throw new Exception("AES101"); //Encrypted NOT correctly: Nor the configured key nor any other alternate key is able to decrypt the encrypt content.
        } // Decrypt_AES



        /// <summary> Entschlüsselt einen Text aus der Konfiguration </summary>
        public static void Decrypt_AES_SingleKey(XmlDocument xDoc, SecureString theKey)
        {
            if (xDoc == null)
                throw new ArgumentNullException("Decrypt: xDoc Parameter must not be null!");
            if (theKey == null)
                throw new ArgumentNullException("Decrypt: key Parameter must not be null!");

            try
            {
                XmlNodeList encryptedElements = xDoc.GetElementsByTagName("EncryptedData");
                // A document without EncryptedData returns here, so Decrypt_AES counts the first
                // key it tries as correct.
                if (encryptedElements == null || encryptedElements.Count == 0)
                    return;

                // Create the container for the new key which is valid only in this session
                AesCryptoServiceProvider aesKey = new AesCryptoServiceProvider();
                byte[] salt = System.Text.Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");

                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(EncryptDecrypt_KeyBased.SecureStringToString(theKey), salt);

                aesKey.Padding = PaddingMode.ISO10126;

                // Derived in the same order as in Encrypt_AES. DecryptData reads each element's IV
                // from the front of its cipher value, so only the derived key has to match.
                aesKey.IV = key.GetBytes(aesKey.BlockSize / 8);
                aesKey.Key = key.GetBytes(aesKey.KeySize / 8);


                // A wrong key surfaces as an exception here, which Decrypt_AES treats as "try the
                // next key". Elements already replaced stay decrypted.
                while (encryptedElements.Count > 0) // encryptedElements[0] has changed because the element will be replaced with the decrypted data
                {
                    //Get the elementToEncrypt from the Container
                    EncryptedXml encryptedXml = new EncryptedXml(xDoc);
                    EncryptedData encryptedData = new EncryptedData();
                    encryptedData.LoadXml(encryptedElements[0] as XmlElement);

                    //Decrypt and replace data
                    byte[] _clearBytes = encryptedXml.DecryptData(encryptedData, aesKey);
                    encryptedXml.ReplaceData(encryptedElements[0] as XmlElement, _clearBytes);

                    encryptedElements = xDoc.GetElementsByTagName("EncryptedData");
                }
            }
            catch (Exception exc)
            {
                Logger.Error(exc.Message, exc);
                throw;    //redirect the exception
            }
        }

        /// <summary> Check if the XmlDocument is encrypted </summary>
        public static bool IsEncrypted(XmlDocument xDoc)
        {
            try
            {
                // A null document throws inside the try and is reported as not encrypted.
                XmlNodeList encryptedElements = xDoc.GetElementsByTagName("EncryptedData");
                return (encryptedElements != null && encryptedElements.Count > 0);
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Null input throws. The caller owns the returned SecureString and should dispose it.
        /// </summary>
        public static SecureString StringToSecureString(string input)
        {
            SecureString _secureString = new SecureString();

            int len = input.Length;
            char[] cString = input.ToCharArray(0, len);

            foreach (char c in cString)
                _secureString.AppendChar(c);

            return _secureString;
        }

        public static string SecureStringToString(SecureString input)
        {
            return PtrToStringBSTR(SecureStringToBSTR(input)); ;
        }

        private static IntPtr SecureStringToBSTR(SecureString ss)
        {
            return Marshal.SecureStringToBSTR(ss);
        }

        private static string PtrToStringBSTR(IntPtr ptr)
        {
            string _ptrstr = Marshal.PtrToStringBSTR(ptr);
            // The unmanaged BSTR is zeroed and freed right after copying, so the pointer must not
            // be used afterwards.
            Marshal.ZeroFreeBSTR(ptr);
            return _ptrstr;
        }
    }

    /// <summary>
    /// Builds WCF faults whose reason carries one text per loaded culture, each prefixed with the
    /// error code.
    /// </summary>
    public static class ExceptionHandling
    {
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(() => LogManager.GetLogger(typeof(ExceptionHandling)));

        private static ILog Logger
        {
            get { return LoggerLazy.Value; }
        }

        private static List<CultureInfo> _i18nCultures = new List<CultureInfo>();

        private static LocalizationContract.ILocalization _localization;

        public static LocalizationContract.ILocalization Localization
        {
            get { return _localization ?? (_localization = new StaticClassBasedLocalization()); }
            set { _localization = value; }
        }

        public static string GetExceptionCode(this FaultException fex)
        {
            if (fex == null)
                return null;

            if (fex.Reason == null)
                return null;

            if (fex.Reason.Translations == null || fex.Reason.Translations.Count == 0)
                return null;

            // Treats the first 10 characters as the code, as written by BuildFaultReason as code +
            // " - " + text. For example, "ABCDEFGHIJ - msg" yields "ABCDEFGHIJ". This only works
            // while codes are exactly 10 characters long.
            if (fex.Reason.Translations[0].Text.Length <= 10)
                return fex.Reason.ToString(); // this is a backup for simple string - should not occur

            return fex.Reason.Translations[0].Text.Substring(0, 10);
        }

        public static string GetDefaultTranslation(this FaultException fex)
        {
            if (fex == null)
                return null;

            if (fex.Reason == null)
                return null;

            if (fex.Reason.Translations == null || fex.Reason.Translations.Count == 0)
                return null;

            foreach (FaultReasonText reason in fex.Reason.Translations)
            {
                // The match is exact and case-sensitive. Without an "en-US" text,
                // FaultReason.ToString() is returned instead.
                if (reason.XmlLang.Equals("en-US"))
                {
                    return reason.Text;
                }
            }
            return fex.Reason.ToString(); // this is a backup for simple string - should not occur
        }

        public static FaultException<ExceptionDetail> CreateFaultException(string code, Exception exc, bool loggException, params string[] data)
        {
            return new FaultException<ExceptionDetail>(new ExceptionDetail(exc), BuildFaultReason(code, exc, loggException, data));
        }

        public static FaultException CreateFaultException(string code, bool loggException, params string[] data)
        {
            return new FaultException(BuildFaultReason(code, null, loggException, data));
        }

        /// <summary>
        /// Logging is on by default in this overload.
        /// </summary>
        public static FaultException CreateFaultException(string code, params string[] data)
        {
            return CreateFaultException(code, true, data);
        }

        private static FaultReason BuildFaultReason(string code, Exception exc, bool loggException, params string[] data)
        {
            List<FaultReasonText> faultReasons = new List<FaultReasonText>();

            lock (_i18nCultures)
            {
                if (_i18nCultures.Count == 0)
                {
                    I18N.Init("en-US");
                    // Runs only on the first call. Every translation key must be a valid culture
                    // name, or CultureInfo throws.
                    _i18nCultures = I18N.LoadAllTranslations().Keys.Select(culture => new CultureInfo(culture)).ToList();
                }

                foreach (CultureInfo culture in _i18nCultures)
                {
                    string s = Localization.L10N(code, culture.IetfLanguageTag);

                    if (data != null && data.Length > 0)
                    {
                        // Texts without "{0}" get one placeholder per data item. For example,
                        // "Text" with data ["a", "b"] becomes "Text / {0} / {1}" and then "Text /
                        // a / b". Texts that contain "{1}" but receive only one item make
                        // string.Format throw.
                        if (!s.Contains("{0}"))
                        {
                            for (int i = 0; i < data.Length; i++)
                            {
                                s += " / {" + i + "}";
                            }
                        }

                        if (s.Equals(code))
                            faultReasons.Add(new FaultReasonText(string.Format(s, data), culture));
                        else
                            faultReasons.Add(new FaultReasonText(code + " - " + string.Format(s, data), culture));
                    }
                    else
                    {
                        // A text equal to the code is used as is, so the code does not appear
                        // twice.
                        if (s.Equals(code))
                            faultReasons.Add(new FaultReasonText(s, culture));
                        else
                            faultReasons.Add(new FaultReasonText(code + " - " + s, culture));
                    }
                }

                if (loggException)
                {
                    // The log always uses the "en" text, independent of the culture list. For
                    // example, "Text" with data ["x"] is logged as "CODE - Text x".
                    string desc = Localization.L10N(code, "en");
                    if (data != null && data.Length > 0)
                    {
                        if (!desc.Contains("{0}"))
                            desc += " {0}";
                        Logger.Error(handler => handler("{0} - {1}", code, string.Format(desc, data)));

                    }
                    else
                    {
                        Logger.Error(handler => handler("{0} - {1}", code, desc));
                    }


                    if (exc != null)
                    {
                        Logger.Error(exc.Message + (exc.InnerException != null && exc.InnerException.Message != null ? exc.InnerException.Message : ""));
                    }
                }
            }
            return new FaultReason(faultReasons);
        }
    }
}
