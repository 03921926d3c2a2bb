/*
 * Signs a small XML document with an enveloped signature made with a fresh 1024-bit RSA key, and
 * saves it to a temp file. It then checks that XmlHelper.VerifyXmlFile accepts the file with the
 * public key and rejects it once the signed version text is changed.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Xunit;
using ZALVAVIA.Automator.Globals;

public class XmlHelperTests
{
    [Fact]
    public void VerifyXmlFile_AcceptsSignedDocument_RejectsTamperedOne()
    {
        using (var key = new RSACryptoServiceProvider(1024))
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml("<versions><system version=\"5.0\" /></versions>");
            var signedXml = new SignedXml(doc) { SigningKey = key };
            // The empty Uri references the whole document. The enveloped transform leaves out the
            // Signature element, which is appended inside that same document.
            var reference = new Reference { Uri = "" };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));

            var file = Path.GetTempFileName();
            doc.Save(file);
            var publicKey = key.ToXmlString(false);
            Assert.True(XmlHelper.VerifyXmlFile(file, publicKey, true, true));

            // Changing "5.0" to "9.9" alters the signed content but not the stored digest, so
            // verification must fail.
            File.WriteAllText(file, File.ReadAllText(file).Replace("5.0", "9.9"));
            Assert.False(XmlHelper.VerifyXmlFile(file, publicKey, true, true));
            File.Delete(file);
        }
    }
}
