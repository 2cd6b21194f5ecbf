/*
 * Loads an XML document from a path taken from the string table, moves to the first descendant
 * element whose name also comes from the string table, and returns one attribute of that element.
 * ReadAppVersion is the only entry point and fixes which attribute is read. The file is loaded
 * again on every call, and nothing is cached.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Resources;

namespace Analytics
{
    internal class ManifestReader 
    {
        /// <summary>
        /// This is fixed at false, so a missing element returns null instead of throwing
        /// FormatException.
        /// </summary>
        private static readonly bool throwOnMissing = false;

        public static string ReadAppVersion()
        {
            return getAttributeValue(StringTable.ReadString(1269));
        }

        private static string getAttributeValue(string attributeName)
        {
            XDocument document = XDocument.Load(StringTable.ReadString(1284));

            if (document != null)
            {
                // If ReadToDescendant finds no match, the reader ends up past the content and
                // IsStartElement returns false, which sends control into the missing-element
                // branch.
                using (XmlReader reader = document.CreateReader())
                {
                    // get to the first node 
                    reader.ReadToDescendant(StringTable.ReadString(1319));

                    // element exists? 
                    if (!reader.IsStartElement())
                    {
                        if (throwOnMissing)
                            throw new FormatException(StringTable.ReadString(1326));
                        else
                            return null;
                    }

                    // return attribute value 
                    return reader.GetAttribute(attributeName);
                }
            }
            return null;
        }
    }
}
