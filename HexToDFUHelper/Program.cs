/*
 * Takes one Intel HEX path, reads the embedded version and IDs through IntelHex.GetBuildVersion,
 * and uses the STDFUFILES functions to write a DFU file named after that version in the input's
 * directory. It then copies the hex file under the matching versioned name. The DFU bytes are
 * base64-encoded into an XML update document, which gets a header and an enveloped XML signature
 * from a certificate. Each failed precondition shows a message box and returns -1, while a full
 * run returns 0.
 */
using System;
using System.IO;
using System.Windows.Forms;
using HexToDFUHelper.Properties;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using CylaTec;
using System.Xml;
using System.Security.Cryptography.X509Certificates;

namespace HexToDFUHelper
{
    public static class Program
    {
        /// <summary>
        /// The return value is the exit code: -1 after any message box, 0 once the DFU, hex copy
        /// and XML are written.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {

            string filepath;

            // check if it exists
            if(!File.Exists(Path.Combine(Application.StartupPath, "STDFUFiles.dll")))
            {
                // The library is checked before the arguments, so a missing library is reported
                // first.
                System.Windows.Forms.MessageBox.Show("This program needs STDFUFiles.dll from the STM32 DFU pack to run successfully");
                return -1;
            }

            // check if the args are valid
            if (args.Length != 1)
            {
                System.Windows.Forms.MessageBox.Show("This program needs one argument which is the path to the hex file");
                return -1;
            }    
            
            //lets check if the file exists or not
            filepath = args[0];

            if (!File.Exists(filepath))
            {
                System.Windows.Forms.MessageBox.Show("The specified file doesn't exist");
                return -1;
            }

            var versionWrapper = IntelHex.GetBuildVersion(args[0]);

            // Null means no record at the version address came before the end-of-file record or
            // the end of the stream.
            if (versionWrapper == null || versionWrapper.version == null)
            {
                System.Windows.Forms.MessageBox.Show("Hex file doesn't contain embedded version information");
                return -1;
            }

            uint Bcd = 0;
            // Both handles start as IntPtr.Zero and are filled in by reference by the STDDFU calls
            // below.
            IntPtr pImageList = IntPtr.Zero;
            IntPtr hDfuFile = IntPtr.Zero;
            string path = string.Empty;

            // Output goes into the input file's own directory, with a relative input path resolved
            // first.
            path = Path.GetDirectoryName(Path.GetFullPath(filepath));

            if(!Directory.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show("DFU output directory " + path + " doesn't exist");
                return -1;
            }


            string dfufile = "Stainless Steel Logger Firmware v" + versionWrapper.version.ToString(4) + ".dfu";

            string hexOutputfile = "Stainless Steel Logger Firmware v" + versionWrapper.version.ToString(4) + ".hex";
            // Both names are joined to the input directory. The XML later reuses the DFU path with
            // its extension swapped.
            hexOutputfile = Path.Combine(path, hexOutputfile);
            dfufile = Path.Combine(path, dfufile);

            // The image name is set only when loading returns this status code; when loading
            // fails no DFU file is made.
            if (0x12340000 == STDDFU.STDFUFILES_ImageFromFile(filepath, ref pImageList, 0))
            {
                STDDFU.STDFUFILES_SetImageName(pImageList, dfufile);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("The hex file couldn't be read into a DFU image");
                return -1;
            }

            // The DFU suffix takes the IDs read from the hex file, as the XML header does.
            STDDFU.STDFUFILES_CreateNewDFUFile(dfufile, ref hDfuFile, (uint)versionWrapper.VID, (uint)versionWrapper.PID, Bcd);
            // The calls run in order: create the file, append the loaded image, close the file,
            // then release the image list.
            STDDFU.STDFUFILES_AppendImageToDFUFile(hDfuFile, pImageList);

            // Close files
            STDDFU.STDFUFILES_CloseDFUFile(hDfuFile);
            STDDFU.STDFUFILES_DestroyImage(ref pImageList);
            // The copy overwrites any existing file; an input that already has the versioned name
            // is left as it is.
            if (!hexOutputfile.Equals(Path.GetFullPath(filepath), StringComparison.OrdinalIgnoreCase))
            {
                File.Copy(filepath, hexOutputfile, true);
            }

            // now lets generate the xml
            GenerateXML(dfufile, versionWrapper);

            return 0;
        }

        /// <summary>
        /// Builds an Update element with Header then Firmware children and signs it. It saves the
        /// result beside the DFU with the same name, so a file ending in v1.2.3.4.dfu gives
        /// v1.2.3.4.xml.
        /// </summary>
        private static void GenerateXML(string dfuname, IntelHex.HexVersionWrapper version)
        {

            // The certificate is loaded Exportable so that SignDocument can read its private key
            // out as XML.
            var cert = new X509Certificate2("S:\\R&D\\Software development\\2010 Code Signing.pfx", "PFX_PASSWORD_PLACEHOLDER", X509KeyStorageFlags.Exportable);

            // read all the bytes from the file
            byte[] dfuBytes = File.ReadAllBytes(dfuname);

            XmlDocument xmlDoc = new XmlDocument();

            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // DocumentElement is still null on a new document, so the declaration is inserted as
            // the first child.
            XmlElement root = xmlDoc.DocumentElement;
            xmlDoc.InsertBefore(xmldecl, root);

            XmlElement update = xmlDoc.CreateElement(string.Empty, "Update", string.Empty);

            XmlNode firmware = xmlDoc.CreateNode(XmlNodeType.Element, "Firmware", "");

            XmlNode header = xmlDoc.CreateNode(XmlNodeType.Element, "Header", "");

            // now lets add the xml for the header
            writeHeader(xmlDoc, header, version);

            // The whole DFU file is embedded as a single base64 text node under Firmware.
            XmlText text = xmlDoc.CreateTextNode(Convert.ToBase64String(dfuBytes));

            //append the text to firmware node
            firmware.AppendChild(text);

            // add both header and firmware to the update element
            update.AppendChild(header);
            update.AppendChild(firmware);

            // Update becomes the document element, and SignDocument later appends the Signature
            // inside it.
            xmlDoc.AppendChild(update);

            // Signing has to come after the tree is complete, because the signature covers the
            // document as it stands at that moment.
            SignDocument(xmlDoc, cert);

            //save the document
            string xmlpath = Path.GetDirectoryName(dfuname) + "/" + Path.GetFileNameWithoutExtension(dfuname) + ".xml";

            xmlDoc.Save(xmlpath);
        }

        /// <summary>
        /// Fills Header with DateGenerated, Revision and Device, in that order, where Device holds
        /// PID before VID.
        /// </summary>
        private static void writeHeader(XmlDocument doc, XmlNode node, IntelHex.HexVersionWrapper version)
        {

            var Revision = doc.CreateNode(XmlNodeType.Element, "Revision", "");
            Revision.InnerText = version.version.ToString(4);

            // now lets create a Device header
            var Device = doc.CreateNode(XmlNodeType.Element, "Device", "");

            var PID = doc.CreateNode(XmlNodeType.Element, "PID", "");
            var VID = doc.CreateNode(XmlNodeType.Element, "VID", "");

            // The x4 format gives at least four lowercase hex digits, so a PID of 43962 becomes
            // abba.
            PID.InnerText = version.PID.ToString("x4");
            VID.InnerText = version.VID.ToString("x4");

            Device.AppendChild(PID);
            Device.AppendChild(VID);

            var DateGenerated = doc.CreateNode(XmlNodeType.Element, "DateGenerated", "");
            // Uses local time in the current culture's default format.
            DateGenerated.InnerText = DateTime.Now.ToString();

            // add the headers to header node
            node.AppendChild(DateGenerated);
            node.AppendChild(Revision);
            node.AppendChild(Device);

        }

        private static void SignDocument(XmlDocument doc, X509Certificate2 cert)
        {
            // The empty-URI reference plus the enveloped transform sign the whole document except
            // the Signature element itself.
            SignedXml signedXml = new SignedXml(doc);
            

            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

            CspParameters param = new CspParameters();
            // An ephemeral key keeps the imported private key out of persistent key containers.
            param.Flags = CspProviderFlags.CreateEphemeralKey;

            using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider(param))
            {
                // Copies the certificate's key, private parts included, into the provider, which
                // needs the Exportable flag used when loading.
                csp.FromXmlString(cert.PrivateKey.ToXmlString(true));

                signedXml.SigningKey = csp;

                Reference reference = new Reference("");


                XmlDsigEnvelopedSignatureTransform signatureTransform = new XmlDsigEnvelopedSignatureTransform();

                reference.AddTransform(signatureTransform);

                signedXml.AddReference(reference);

                KeyInfo keyInfo = new KeyInfo();
                
                // The certificate goes into KeyInfo so a verifier can take the public key from the
                // signature.
                keyInfo.AddClause(new KeyInfoX509Data(cert));
                signedXml.KeyInfo = keyInfo;


                signedXml.ComputeSignature();

                XmlElement signedElement = signedXml.GetXml();

                // GetXml's element belongs to a different document, so it is imported into doc
                // before being appended under Update.
                doc.DocumentElement.AppendChild(doc.ImportNode(signedElement, true));
            }
        }
    }
}
