/*
 * Builds a tree of per-country XML files under a fixed ProgramData folder from XML documents
 * embedded in this assembly. Main first gets a manufacturer name from CheckBrand and reduces it to
 * a short brand code. That code prefixes every resource name it loads. A brand-specific index
 * resource lists the countries, and each listed country's document is written as a flat file. Some
 * countries have several language documents, and these go into a subfolder named after the
 * country. The whole output folder is deleted and rebuilt on every run, so files from an earlier
 * run never survive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using System.Management;

namespace ServiceXmlBuilder
{
    /// <summary>
    /// Holds the brand code in a static field, so Main must set it before any resource name is
    /// built from it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main first stores the name returned by CheckBrand here, then replaces it with the
        /// resource prefix code ACR, GWY or PB.
        /// </summary>
        static string brand;

        /// <summary>
        /// Writes one country document straight into the SupportCountry folder. The base path ends
        /// in a backslash, so Name (for example "XX_Name (Local).xml") is the whole file name. Save
        /// replaces any existing file of that name.
        /// </summary>
        public static void CreateXML(CountryInfoStructure StructureValue)
        {
            string CountryXmlPath = @"C:\ProgramData\Alririo\CareCenter\SupportCountry\" + StructureValue.Name;
            XmlDocument doc = new XmlDocument();
            doc = StructureValue.Value;
            doc.Save(CountryXmlPath);
        }

        /// <summary>
        /// Writes one language document into a subfolder named after its country. The folder is
        /// created on first use, because Main has just wiped SupportCountry.
        /// </summary>
        public static void CreateLinksXML(CountryInfoStructure StructureValue, string CountryName)
        {
            if (!Directory.Exists(@"C:\ProgramData\Alririo\CareCenter\SupportCountry\" + CountryName))
            {
                Directory.CreateDirectory(@"C:\ProgramData\Alririo\CareCenter\SupportCountry\" + CountryName);
            }

            // The resulting path looks like ...\SupportCountry\Canada\French.xml. The same
            // language file name can exist under several countries without clashing.
            string CountryXmlPath = @"C:\ProgramData\Alririo\CareCenter\SupportCountry\" + CountryName + "\\" + StructureValue.Name;
            XmlDocument doc = new XmlDocument();
            doc = StructureValue.Value;
            doc.Save(CountryXmlPath);
        }

        /// <summary>
        /// Main runs in a fixed order: brand detection, index parsing, wiping the folder, then flat
        /// country files, then language subfolders. The folder must be wiped before anything is
        /// written, or the new files would be deleted.
        /// </summary>
        static void Main(string[] args)
        {
            List<string> CountryNameList = new List<string>();

            brand = CheckBrand();

            // The checks run in order and the first substring match wins. CheckBrand can return a
            // fourth value that matches none of them, and that value falls through to the final
            // else and becomes ACR.
            if (brand.ToLowerInvariant().Contains("alririo"))
            {
                brand = "ACR";
            }
            else if (brand.ToLowerInvariant().Contains("gateway"))
            {
                brand = "GWY";
            }
            else if (brand.ToLowerInvariant().Contains("telmetix"))
            {
                brand = "PB";
            }
            else
            {
                brand = "ACR";
            }


            // Embedded resources are named by the default namespace plus the folder path joined
            // with dots. For code PB this gives "ServiceXmlBuilder.PB.CountryISO.xml", so each
            // brand has its own country index.
            string xmlIsoName = "ServiceXmlBuilder." + brand + ".CountryISO.xml"; ;
            Stream xmlIsoStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(xmlIsoName);
            StreamReader xmlIsoReader = new StreamReader(xmlIsoStream);
            XmlDocument isoDoc = new XmlDocument();
            isoDoc.LoadXml(xmlIsoReader.ReadToEnd());

            // Every Country element under Root is read for its ISO, CountryName and LocalName
            // child elements. Those children are dereferenced directly, so they are expected to be
            // present.
            XmlNodeList isoNode = isoDoc.SelectNodes("Root/Country");
            foreach (XmlNode node in isoNode)
            {
                string CountryName = "";
                // A blank LocalName leaves just the country name. Otherwise the local name is
                // added in parentheses: CountryName "Name" with LocalName "Local" becomes "Name
                // (Local)".
                if (!node["LocalName"].InnerText.Trim().Equals(""))
                {
                    CountryName = node["CountryName"].InnerText.Trim() + " (" + node["LocalName"].InnerText.Trim() + ")";
                }
                else
                {
                    CountryName = node["CountryName"].InnerText.Trim();
                }

                // With ISO "XX" this yields "XX_Name (Local).xml". The string is used both as the
                // embedded resource suffix and as the output file name, so the resource files must
                // be named exactly this way.
                CountryNameList.Add(node["ISO"].InnerText.Trim() + "_" + CountryName + ".xml");
            }

            // Deletes the folder recursively and recreates it empty, so countries dropped from the
            // index leave no old files behind.
            if (Directory.Exists(@"C:\ProgramData\Alririo\CareCenter\SupportCountry"))
            {
                Directory.Delete(@"C:\ProgramData\Alririo\CareCenter\SupportCountry", true);
                Directory.CreateDirectory(@"C:\ProgramData\Alririo\CareCenter\SupportCountry");
            }
            else
            {
                Directory.CreateDirectory(@"C:\ProgramData\Alririo\CareCenter\SupportCountry");
            }


            DirectoryInfo directory = new DirectoryInfo(@"C:\ProgramData\Alririo\CareCenter\SupportCountry");

            string strPath = @"C:\ProgramData\Alririo\CareCenter\SupportCountry\";

            // The path ends in a backslash, so fi.Directory is SupportCountry itself. Create does
            // nothing when the folder already exists.
            FileInfo fi = new FileInfo(strPath);
            fi.Directory.Create();

            List<CountryInfoStructure> CountryInfoStructureList = new List<CountryInfoStructure>();

            XmlDocument doc = new XmlDocument();

            Assembly asm = Assembly.GetExecutingAssembly();

            // Loads every document before writing any, so no file is written while resources are
            // still being read.
            foreach (string CountryName in CountryNameList)
            {
                try
                {
                    doc = new XmlDocument();
                    string resourceName = "ServiceXmlBuilder." + brand + "." + CountryName;

                    // GetManifestResourceStream returns null when no resource has that name. The
                    // load then throws, and the catch below skips only that country, so the others
                    // are still written.
                    doc.Load(asm.GetManifestResourceStream(resourceName));
                    CountryInfoStructureList.Add(new CountryInfoStructure { Name = CountryName, Value = doc });
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }

            // Only countries whose resource loaded without error reach this loop.
            foreach (var structures in CountryInfoStructureList)
            {
                CreateXML(structures);
            }


            // One try block covers every language section. The first failure, such as a missing
            // language resource, silently ends all remaining sections, while files already written
            // stay on disk.
            try
            {
                //Switzerland
                if ("ACR" == brand)
                {
                    // Under ACR, Switzerland gets French, German and Italian documents, loaded
                    // from resources named like "ServiceXmlBuilder.ACR.Switzerland.French.xml".
                    List<string> LanguageNameList = new List<string>();
                    List<CountryInfoStructure> LanguageInfoStructureList = new List<CountryInfoStructure>();

                    LanguageNameList.Add("French.xml");
                    LanguageNameList.Add("German.xml");
                    LanguageNameList.Add("Italian.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Switzerland." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    // Each country loads all of its language documents before writing any. If one
                    // load fails, nothing is written for that country.
                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        CreateLinksXML(Lgstructures, "Switzerland");
                    }

                    //Canada
                    LanguageNameList = new List<string>();
                    // The lists are reassigned rather than cleared, so the Switzerland documents
                    // are not written again under Canada.
                    LanguageInfoStructureList = new List<CountryInfoStructure>();

                    LanguageNameList.Add("English.xml");
                    LanguageNameList.Add("French.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Canada." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        CreateLinksXML(Lgstructures, "Canada");
                    }

                    //Belgium (België)
                    LanguageNameList = new List<string>();
                    LanguageInfoStructureList = new List<CountryInfoStructure>();

                    LanguageNameList.Add("Dutch.xml");
                    LanguageNameList.Add("French.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Belgium." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        // The folder name contains a non-ASCII letter. It is passed on as a .NET
                        // string, so the folder is created with that exact name.
                        CreateLinksXML(Lgstructures, "Belgium (België)");
                    }
                }
                else if ("PB" == brand)
                {
                    // PB gets Switzerland in French and German only, plus Belgium, and has no
                    // Canada section.
                    List<string> LanguageNameList = new List<string>();
                    List<CountryInfoStructure> LanguageInfoStructureList = new List<CountryInfoStructure>();

                    //Switzerland
                    LanguageNameList.Add("French.xml");
                    LanguageNameList.Add("German.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Switzerland." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        CreateLinksXML(Lgstructures, "Switzerland");
                    }

                    //Belgium (België)
                    LanguageNameList = new List<string>();
                    LanguageInfoStructureList = new List<CountryInfoStructure>();

                    LanguageNameList.Add("Dutch.xml");
                    LanguageNameList.Add("French.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Belgium." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        CreateLinksXML(Lgstructures, "Belgium (België)");
                    }
                }
                else if ("GWY" == brand)
                {
                    // GWY gets only the Canada English and French documents.
                    List<string> LanguageNameList = new List<string>();
                    List<CountryInfoStructure> LanguageInfoStructureList = new List<CountryInfoStructure>();

                    //Canada
                    LanguageNameList.Add("English.xml");
                    LanguageNameList.Add("French.xml");

                    foreach (string lnstuc in LanguageNameList)
                    {
                        XmlDocument Lstruct = new XmlDocument();
                        string resourceName = "ServiceXmlBuilder." + brand + ".Canada." + lnstuc;

                        Lstruct.Load(asm.GetManifestResourceStream(resourceName));
                        LanguageInfoStructureList.Add(new CountryInfoStructure { Name = lnstuc, Value = Lstruct });
                    }

                    foreach (var Lgstructures in LanguageInfoStructureList)
                    {
                        CreateLinksXML(Lgstructures, "Canada");
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Looks up the brand first in the 32-bit registry view, then the native view, then the WMI
        /// manufacturer, and finally falls back to "Alririo". It always returns one of four fixed
        /// lowercase-matched names, never null or empty.
        /// </summary>
        static string CheckBrand()
        {
            // Stays empty until a registry or WMI source gives a value. The empty check below
            // decides whether WMI is queried at all.
            string AEKOEMMetaData_Brand = string.Empty;
            RegistryKey key = null;
            try
            {
                // The Wow6432Node key is tried first. The native SOFTWARE\OEM\Metadata key is read
                // only when that first key exists but lacks a string Brand value.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\OEM\Metadata");
                if (key != null)
                {
                    object Brand = key.GetValue("Brand");
                    // A Brand value of any type other than string, such as a DWORD, counts as
                    // absent.
                    if (Brand != null && Brand is string)
                    {
                        key.Close();
                        AEKOEMMetaData_Brand = (string)Brand;
                    }
                    else
                    {
                        key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\Metadata");
                        if (key != null)
                        {
                            Brand = key.GetValue("Brand");
                            if (Brand != null && Brand is string)
                            {
                                key.Close();
                                AEKOEMMetaData_Brand = (string)Brand;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            if (string.IsNullOrEmpty(AEKOEMMetaData_Brand))
            {
                try
                {
                    // Queries the manufacturer from WMI. When several Win32_ComputerSystem
                    // instances are returned, the last one read with a non-null Manufacturer
                    // decides the value.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
                    ManagementObjectCollection vendors = searcher.Get();
                    foreach (ManagementObject vendor in vendors)
                    {
                        try
                        {
                            if (vendor.GetPropertyValue("Manufacturer") != null)
                            {
                                AEKOEMMetaData_Brand = vendor["Manufacturer"].ToString();
                            }
                        }
                        catch (Exception vex)
                        {
                            // If reading one instance fails, the brand is set to "Alririo", but a
                            // later instance can still overwrite it.
                            AEKOEMMetaData_Brand = "Alririo";
                        }
                    }

                }
                catch (Exception ex)
                {
                    AEKOEMMetaData_Brand = "Alririo";
                }

            }

            // Covers a WMI Manufacturer that is an empty string, as well as no source answering at
            // all.
            if (string.IsNullOrEmpty(AEKOEMMetaData_Brand))
            {
                AEKOEMMetaData_Brand = "Alririo";
            }



            // The order decides the result when several names appear in one string. A value
            // containing both the second and third names becomes "Gateway". Any value matching
            // none of the four maps to the same default as an empty one.
            if (AEKOEMMetaData_Brand.ToLowerInvariant().Contains("alririo"))
            {
                AEKOEMMetaData_Brand = "alririo";
            }
            else if (AEKOEMMetaData_Brand.ToLowerInvariant().Contains("gateway"))
            {
                AEKOEMMetaData_Brand = "Gateway";
            }
            else if (AEKOEMMetaData_Brand.ToLowerInvariant().Contains("telmetix"))
            {
                AEKOEMMetaData_Brand = "TelmeTix";
            }
            else if (AEKOEMMetaData_Brand.ToLowerInvariant().Contains("founder"))
            {
                AEKOEMMetaData_Brand = "founder";
            }
            else
            {
                AEKOEMMetaData_Brand = "alririo";
            }

            return AEKOEMMetaData_Brand;
        }

        /// <summary>
        /// Pairs a file name, with its .xml extension, with the loaded document. The struct is
        /// copied by value, but every copy refers to the same XmlDocument.
        /// </summary>
        public struct CountryInfoStructure
        {
            public string Name { get; set; }
            public XmlDocument Value { get; set; }
        }
    }
}
