/*
 * Reads and writes signed, encrypted license documents whose XML nodes map by name onto the public
 * properties of the base type, using reflection. Loading reads four blobs (signature, public key,
 * session key, data), verifies the signature over the encrypted data, and decrypts it into the
 * shared doc field. A LicenseParser then calls ldValue for each node named after a property, which
 * converts and assigns the value. Generating runs the same steps the other way: it checks the
 * version and serial, decrypts a template from a resource, fills the template through gnValue,
 * saves it, and Encrypt writes the four blobs in the order Load reads them. The handlers work on
 * doc and type, so they only make sense during the parse that set doc.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;


namespace CyriLix
{
    internal sealed class Loader : MelnoBex
    {
        internal Loader()
        {
            // Every reflection lookup below uses the base type, so the properties that map to
            // license nodes are the public instance properties visible there.
            type = GetType().BaseType;
        }
        internal Loader(bool target)
        {
            IsTarget = target;
            type = GetType().BaseType;
        }

        /// <summary>
        /// Turns a value whose upper-case text equals TRUE or FALSE into a Boolean and returns any
        /// other value unchanged, so ldValue gets a Boolean for those and a string for the rest.
        /// </summary>
        private object GetAttrValue(Object obj)
        {
            String s = obj.ToString().ToUpper();
            if (s == TRUE || s == FALSE)
            {
                return Boolean.Parse(s);
            }
            return obj;
        }
        #region Parse
        /// <summary>
        /// The node must already carry the valid attribute, because this only overwrites its value
        /// with the current Valid flag.
        /// </summary>
        private bool gnValid(XmlNode node)
        {
            ((XmlNode)node.Attributes[attrValid]).Value = Valid.ToString();
            return true;
        }
        /// <summary>
        /// Can only switch Valid on; a missing match leaves Valid as it was.
        /// </summary>
        private bool ldValid(XmlNode node)
        {
            if (((XmlNode)node.Attributes[attrValid]).Value.ToUpper() == TRUE)
                Valid = true;
            return true;
        }
        /// <summary>
        /// Used for the container nodes: they are accepted and nothing is stored.
        /// </summary>
        private bool vContinue(XmlNode node)
        {
            return true;
        }
        /// <summary>
        /// Copies the property named like the node into the template node and leaves the template's
        /// own value wherever the result is empty.
        /// </summary>
        private bool gnValue(XmlNode node)
        {
            Object v = type.GetProperty(node.Name).GetValue(this, null);
            if (v != null)
            {
                String value = v.ToString();
                // A custom collection becomes one child element per entry, with the entry's value
                // in the value attribute; entries with a null or empty name are dropped. The
                // parent's own attribute is left alone.
                if (v is CustColl)
                {
                    CustColl cc = (CustColl) v;
                    foreach (CustomAttribute ca in cc)
                    {
                        String tag = ca.Name;
                        if (tag != null && tag != "")
                        {
                            XmlElement el = doc.CreateElement(tag);
                            el.SetAttribute(attrValue, ca.Value);
                            node.AppendChild(el);
                        }
                    }
                    value = "";
                }
                else
                    if (v is DateTime)
                    {
                        // Dates before 2000 count as unset, so a default DateTime (year 1) keeps
                        // the template's attribute.
                        if (((DateTime)v).Year < 2000)
                        {
                            value = "";
                        }
                    }
                // Only non-empty text replaces the existing attribute value.
                if (value != "")
                {
                    ((XmlNode)node.Attributes[attrValue]).Value = value;
                }
            }
            return true;
        }
        /// <summary>
        /// Reverse of gnValue: reads the node's value attribute and assigns it to the property of
        /// the same name after converting it to the property's type.
        /// </summary>
        private bool ldValue(XmlNode node)
        {
            PropertyInfo pi = type.GetProperty(node.Name, BindingFlags.Public | BindingFlags.Instance);
            try
            {
                Type t = pi.PropertyType;
                if (t == typeof(CustColl))
                {
                    for (int i = 0; i < node.ChildNodes.Count; i ++)
                    {
                        XmlNode el = node.ChildNodes[i];
                        // Each child element adds one CustomAttribute, named by its tag, with the
                        // text of its value attribute.
                        Custom.Add(new CustomAttribute(el.Name, ((XmlNode)el.Attributes[attrValue]).Value.ToString()));
                    }
                    return true;
                }
                Object v = GetAttrValue(((XmlNode)node.Attributes[attrValue]).Value);
                if (v != null)
                {
                    String value = v.ToString();
                    // An empty attribute leaves the property at its current value.
                    if (value != "")
                    {

                        // No conversion happens when the types already match; for example a
                        // Boolean attribute arrives as a Boolean from GetAttrValue. An Int32
                        // property with "42" takes the Int32.Parse branch and gets 42.
                        if (v.GetType() != t)
                        {
                            if (t == typeof(Int32))
                            {
                                v = Int32.Parse(value);
                            }
                            else if (t == typeof(Boolean))
                            {
                                v = Boolean.Parse(value);
                            }
                            else if (t == typeof(DateTime))
                            {
                                // NoCurrentDateDefault gives a time-only string the date
                                // 0001-01-01 rather than today's date.
                                v = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
                            }
                            else // enum - specific class
                            {
                                // Any other property type is built from its String constructor;
                                // SerialNumberStr is one such type.
                                v = t.GetConstructor(new Type[] { typeof(String) }).Invoke(new Object[] { value });
                            }

                        }
                        pi.SetValue(this, v, null);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Reads the blobs in the same order Encrypt writes them. The signature is checked against
        /// the public key stored in the file itself, and it covers the encrypted data, not the
        /// plaintext.
        /// </summary>
        private void LoadEncrypted(FileIO file, XmlDocument doc)
        {
            CryptBlob sig = file.Read();
            CryptBlob pubkey = file.Read();
            CryptBlob ek = file.Read();
            CryptBlob data = file.Read();
            if (!Crypto.Verify(data.Blob, pubkey.Blob, sig.Blob))
                throw new Exception("Signature verification failed");
            Byte[] plain;
            // A zero-length session key marks data encrypted through the string overload, which is
            // the non-WinCE path in Encrypt.
            if (ek.Length == 0)
                plain = Crypto.Decrypt("", data.Blob);
            else
                plain = Crypto.Decrypt(ek.Blob, data.Blob);
            using (MemoryStream memstr = new MemoryStream(plain))
            {
                doc.Load(memstr);
            }
        }
        /// <summary>
        /// On WinCE the data is encrypted with a session key that is returned and stored. Otherwise
        /// the string overload is used and the session blob is written with null, which
        /// LoadEncrypted detects by its zero length.
        /// </summary>
        private void Encrypt(FileIO file, Byte[] lic)
        {
            Byte[] data = null;
            Byte[] ek = null;
            if (IsWinCE)
            {
                data = Crypto.Encrypt(lic, out ek);
            }
            else
            {
                data = Crypto.Encrypt("", lic);
            }
            // The signature is made over the ciphertext so that LoadEncrypted can verify it before
            // decrypting.
            Byte[] pubkey = Crypto.ExportSignatureKey();
            Byte[] sig = Crypto.Sign(data);
            file.Write(new CryptBlob(BlobType.Signature, sig));
            file.Write(new CryptBlob(BlobType.PublicKey, pubkey));
            if (IsWinCE)
                file.Write(new CryptBlob(BlobType.SessionKey, ek));
            else
                file.Write(new CryptBlob(BlobType.SessionKey, null));
            file.Write(new CryptBlob(BlobType.Data, data));
            // The FileIO is disposed here, so callers must not write to it again.
            file.Dispose();
        }
        /// <summary>
        /// FileMode.Open requires the file to exist already.
        /// </summary>
        public void Load(String loadFileName)
        {
            FileIO file;
            try
            {
                file = new FileIO(loadFileName, FileMode.Open);
            }
            catch (Exception )
            {
                throw;
            }
            Load(file); 
        }
        /// <summary>
        /// Wraps the bytes in a MemoryStream so the FileIO overload does the work.
        /// </summary>
        internal override void Load(byte[] stream)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(stream))
                {
                    FileIO file = new FileIO(ms);
                    Load(file);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #region Load and Generate
        /// <summary>
        /// The parse table maps each public property name to ldValue, the empty name to ldValid,
        /// and the three container node names to vContinue.
        /// </summary>
        internal override void Load(FileIO file)
        {
            doc = new XmlDocument();
            try
            {
                LoadEncrypted(file, doc);
                file.Dispose();
            }
            catch (Exception )
            {
                throw;
            }
            LicenseParser lp = new LicenseParser(doc);
            PropertyInfo[] pi = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < pi.Length; i++)
            {
                lp.AddDelegate(pi[i].Name, new LicNodeDelegate(ldValue));
            }
            lp.AddDelegate("", new LicNodeDelegate(ldValid));
            lp.AddDelegate(nodeAttr, new LicNodeDelegate(vContinue));
            lp.AddDelegate(nodeEnv, new LicNodeDelegate(vContinue));
            lp.AddDelegate(nodeLic, new LicNodeDelegate(vContinue));
            lp.Parse();
            // IsWinCE is recomputed only after every property has been assigned from the document.
            IsWinCE = CheckTargetPlatform();
        }


        /// <summary>
        /// If GenerateLicense fails, false and a message are returned before the file is created;
        /// on success FileMode.Create replaces any existing file.
        /// </summary>
        internal override bool Generate(String saveFileName, out String message)
        {
            message = null;

            byte[] license;
            if (!GenerateLicense(out license, out message))
                return false;
            FileIO file = new FileIO(saveFileName, FileMode.Create);
            Encrypt(file, license);
            return true;
        }
        internal override bool Generate(Stream stream, out String message)
        {
            message = null;

            byte[] license;
            if (!GenerateLicense(out license, out message))
                return false;
            FileIO file = new FileIO(stream);
            Encrypt(file, license);
            return true;
        }
        /// <summary>
        /// The 500-byte capacity is only an initial size; the MemoryStream grows as needed.
        /// </summary>
        internal override bool Generate(out Byte[] license, out String message)
        {
            message = null;
            license = null;

            byte[] lic;
            if (!GenerateLicense(out lic, out message))
                return false;
            using (MemoryStream ms = new MemoryStream(500))
            {
                FileIO file = new FileIO(ms);
                Encrypt(file, lic);
                file.Dispose();
                license = ms.ToArray();
            }
            return true;
        }
        /// <summary>
        /// Builds the plaintext XML license from the current property values. It returns false with
        /// a message on a bad version or serial, and lets decryption or parse errors propagate.
        /// </summary>
        private bool GenerateLicense(out Byte[] lic, out String message)
        {
            bool version = false;
            message = null;
            lic = null;
            Version v;
            try
            {
                // A null or empty AssemblyVersion is accepted without parsing. Otherwise Version
                // needs at least major.minor: "1.2" passes, while "1" throws and produces the
                // message.
                if (AssemblyVersion != null && AssemblyVersion != "")
                    v = new Version(AssemblyVersion);
                version = true;
            }
            catch (Exception)
            {
                message = "Invalid version format.\nVersion format: Major.Minor";
            }
            if (!version)
                return false;
            // The class is fully qualified because the SerialNumber property hides it; Validate
            // also records whether the serial is a trial serial in the trial field.
            if (!CyriLix.SerialNumber.Validate(this.SerialNumber.ToString(), ref trial))
            {
                message = "Invalid serial number";
                return false;
            }
            // The template license comes from a resource stream that is found through the calling
            // assembly.
            Stream stream = GetResourceStream(Assembly.GetCallingAssembly());
            doc = new XmlDocument();
            try
            {
                FileIO file = new FileIO(stream);
                LoadEncrypted(file, doc);
                file.Dispose();
            }
            catch (Exception )
            {
                throw;
            }
            LicenseParser lp = new LicenseParser(doc);
            PropertyInfo[] pi = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < pi.Length; i++)
            {
                // Same table as Load, but with the gn handlers, so the template's values are
                // overwritten in place with the current properties.
                lp.AddDelegate(pi[i].Name, new LicNodeDelegate(gnValue));
            }
            lp.AddDelegate("", new LicNodeDelegate(gnValid));
            lp.AddDelegate(nodeAttr, new LicNodeDelegate(vContinue));
            lp.AddDelegate(nodeEnv, new LicNodeDelegate(vContinue));
            lp.AddDelegate(nodeLic, new LicNodeDelegate(vContinue));
            lp.Parse();
            // The filled template is serialized as it stands; Encrypt is applied later by the
            // Generate overloads.
            using (MemoryStream ms = new MemoryStream(100))
            {
                doc.Save(ms);
                lic = ms.ToArray();
            }
            return true;
        }
        #endregion
    }
}
