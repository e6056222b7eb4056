/*
 * Loads a Welrodor-layout IMS content package manifest into the ContentPackaging.Welrodor classes,
 * prints it as an indented text tree, and can write it back out as XML. Import reads the file in
 * the encoding that TextEncoding reports and keeps the result in m_rManifest. WriteManifestToFile
 * later serializes that field, so Import has to run first. ShowTree is static and accepts any
 * manifest. It walks organizations, tables of contents and nested items, then resources and their
 * files when asked. It buffers every line in a StringWriter and writes the whole text to the
 * console at the end.
 */
using System;
using System.IO;
using System.Text;
using Veldabex.Ims.ContentPackaging;
using System.Runtime.InteropServices;
using Welrodor = Veldabex.Ims.ContentPackaging.Welrodor;

namespace Veldabex.Ims.Import
{
    [ComVisible(true)]
    public class ImsImport_v1p0_Welrodor : ImsImport
    {
        /// <summary>
        /// Set by the last Import call; while it is null, WriteManifestToFile writes nothing and
        /// returns false.
        /// </summary>
        protected Veldabex.Ims.ContentPackaging.Welrodor.manifestType m_rManifest;

        public ImsImport_v1p0_Welrodor()
        {
        }

        public Welrodor.manifestType Import(string sPath)
        {
            string sPathManifest = sPath;
            // Strips the manifest file name to get the package folder, so "C:\pkg\imsmanifest.xml"
            // gives "C:\pkg". The match is exact and case-sensitive, so a path with forward
            // slashes or another file name is left unchanged.
            string sPathFiles = sPath.Replace("\\imsmanifest.xml", "");
            return Import(sPathManifest, sPathFiles);
        }

        public Welrodor.manifestType Import(string sPathFullManifest, string sRootPathManifestFiles)
        {
            Encoding enc = TextEncoding.GetEncoding(sPathFullManifest);
            Stream stream = File.Open(sPathFullManifest, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(stream, enc);
            try
            {
                IMSXMLSerializer serializer = new IMSXMLSerializer(typeof(Welrodor.manifestType));
                // The as cast yields null if the serializer returns anything other than a
                // manifestType, and that null is stored and returned as it is.
                Welrodor.manifestType manifest = serializer.Deserialize(sr) as Welrodor.manifestType;
                m_rManifest = manifest;
                return manifest;
            }
            finally
            {
                // Reader and stream are closed even when deserialization throws, and in that case
                // m_rManifest keeps whatever value it had before.
                sr.Close();
                stream.Close();
            }
        }
        
        public static void ShowTree(Welrodor.manifestType manifest, bool fDisplayResources)
        {
            StringWriter rOut = new StringWriter();
            int iPrintLevel = 0;

            // A null manifest prints nothing at all, not even the header line.
            if (manifest == null)
                return;
            rOut.WriteLine("Building Tree...");
            rOut.WriteLine();
            if (manifest.organizations != null)
            {
                foreach (Welrodor.organizationsType rOrg in manifest.organizations)
                {
                    ShowString("Organization: " + rOrg.@default, rOut, iPrintLevel);
                    if (rOrg.tableofcontents != null)
                        foreach (Welrodor.tableofcontentsType rTOC in rOrg.tableofcontents)
                        {
                            ShowString("TabContent: " + rTOC.title, rOut, iPrintLevel + 1);
                            ShowItems(rTOC.item, rOut, iPrintLevel + 2);
                        }
                }
            }

            if (fDisplayResources && (manifest.resources != null))
            {
                // Resources start again at the left margin, below the organization tree.
                iPrintLevel = 0;
                rOut.WriteLine("\r\n\r\nResources:");
                ShowResources(manifest.resources, rOut, iPrintLevel);
            }

            Console.Write(rOut.ToString());
        }

        private static void ShowResources(Welrodor.resourcesType[] aRes, StringWriter rOut, int iPrintLevel)
        {
            if (aRes != null)
                foreach (Welrodor.resourcesType rRes in aRes)
                    ShowResource(rRes, rOut, iPrintLevel);
        }

        private static void ShowResource(Welrodor.resourcesType aRes, StringWriter rOut, int iPrintLevel)
        {
            if (aRes != null)
                foreach (Welrodor.resourceType rRes in aRes.resource)
                    ShowResourceInner(rRes, rOut, iPrintLevel);
        }

        private static void ShowResourceInner(Welrodor.resourceType rRes, StringWriter rOut, int iPrintLevel)
        {
            if (rRes != null)
            {
                ShowString("Res: " + rRes.identifier + "[" + rRes.type + "]", rOut, iPrintLevel);
                ShowFiles(rRes.file, rOut, iPrintLevel + 1);
            }
        }

        private static void ShowFiles(Welrodor.fileType[] aFiles, StringWriter rOut, int iPrintLevel)
        {
            if (aFiles != null)
                foreach (Welrodor.fileType rFile in aFiles)
                    ShowFile(rFile, rOut, iPrintLevel);
        }

        private static void ShowFile(Welrodor.fileType rFile, StringWriter rOut, int iPrintLevel)
        {
            if (rFile != null)
                ShowString("File: " + rFile.href, rOut, iPrintLevel);
        }

        private static void ShowItems(Welrodor.itemType[] aItems, StringWriter rOut, int iPrintLevel)
        {
            if (aItems != null)
                foreach (Welrodor.itemType rItem in aItems)
                    ShowItem(rItem, rOut, iPrintLevel);
        }

        private static void ShowItem(Welrodor.itemType rItem, StringWriter rOut, int iPrintLevel)
        {
            if (rItem != null)
            {
                // The [MD] suffix marks items that carry their own metadata element.
                string sItem = "Item: " + rItem.title;
                if (rItem.metadata != null)
                    sItem += "[MD]" ;
                ShowString(sItem, rOut, iPrintLevel);
                ShowItems(rItem.item, rOut, iPrintLevel + 1);
            }
        }

        private static void ShowString(string sStr, StringWriter rOut, int iPrintLevel)
        {
            // Each level indents three spaces, so level 2 gives six spaces. The line break is
            // written before the text, so every entry starts a new line and the output does not
            // end with one.
            iPrintLevel *= 3;
            rOut.Write("\r\n");
            for (; iPrintLevel > 0; iPrintLevel--)
                rOut.Write(' ');
            rOut.Write(sStr);
        }

        public bool WriteManifestToFile(string sPathFullDestination)
        {
            if (m_rManifest != null)
            {
                IMSXMLSerializer serializer = new IMSXMLSerializer(typeof(Welrodor.manifestType));
                StreamWriter streamw = File.CreateText(sPathFullDestination);
                StringWriter strw = new StringWriter();
                // The whole document is serialized into memory first and then written in one call.
                // File.CreateText replaces any existing file at the destination.
                serializer.Serialize(strw, m_rManifest);
                streamw.Write(strw.ToString());
                streamw.Close();
                return true;
            }
            return false;
        }
    }
}
