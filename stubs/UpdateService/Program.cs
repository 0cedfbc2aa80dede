// Stand-in for the update web service that Companion asks for upgrades (SOAP 1.1, document/literal, contract
// digiCentral.Website.ServiceSoap: 001 digiCentral/Website/*.cs, MainForm.CheckSoftwareUpgrades). It answers the four
// operations on http://127.0.0.1:<port>/Service.asmx from the application version it is started with and from the
// firmware files in a folder. It references nothing of the project: the firmware bytes are read here.
//
//   mono UpdateService.exe [--port 8731] [--app-version MAJOR.MINOR] [--download-url URL] [--firmware-folder DIR]
//
// Rules:
// - IsApplicationUpgradeAvailable: true when --app-version (default 0.0; "1.5" means major 1, minor 5, shown as 1.05)
//   is newer than the major/minor sent. The title is only logged.
// - GetApplicationUpgrade: GetApplicationUpgradeResult = --download-url (default http://127.0.0.1:<port>/download),
//   newMajor/newMinor = --app-version.
// - Firmware files: every file of exactly 131072 bytes in --firmware-folder (read at each request) whose firmware
//   version at [9..14] and languages version at [0x10009..0x1000E] are both "V" + digit + "." + two digits + edition.
//   The newest is the highest firmware version (major, minor, edition), then the highest languages version.
// - IsFirmwareUpgradeAvailable: true when the newest file's firmware version is newer than the one sent (major,
//   minor, build), or its languages version is newer than the one sent (languageMajor, languageMinor).
//   The serial number is only logged: the file's product mask is encrypted with the project's
//   ObveRix.Cryptography.String and is not read here; the program checks it itself before uploading.
// - GetFirmwareUpgrade: the newest file's bytes under the same rule; otherwise no GetFirmwareUpgradeResult (null).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace UpdateService
{
    /// <summary>
    /// Main parses the command line into the static settings, then serves requests one at a time
    /// from a single HttpListener loop, so the settings are fixed before the first request arrives.
    /// An unknown or malformed argument prints the usage and exits with 2. Handle answers 404 to
    /// anything but a POST to /Service.asmx. Otherwise it takes the first element child of the SOAP
    /// Body as the operation and dispatches on its local name; Read, ReadInt and ReadChar treat a
    /// missing or empty member as null, 0 or '\0'. An exception while handling, such as an unknown
    /// operation or an unparsable number, becomes a 500 SOAP fault with code s:Client.
    /// NewestFirmware rescans the folder in ordinal path order and replaces its pick only on a
    /// strictly newer version, so among equal versions the first path wins.
    /// </summary>
    internal static class Program
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string ServiceNamespace = "digiCentral.Website";
        private const int FirmwareLength = 131072;

        private static int appMajor;
        private static int appMinor;
        private static string downloadUrl;
        private static string firmwareFolder;

        private static int Main(string[] args)
        {
            int port = 8731;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--port":
                            port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                            break;
                        case "--app-version":
                            string[] parts = args[++i].Split('.');
                            appMajor = int.Parse(parts[0], CultureInfo.InvariantCulture);
                            appMinor = parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0;
                            break;
                        case "--download-url":
                            downloadUrl = args[++i];
                            break;
                        case "--firmware-folder":
                            firmwareFolder = args[++i];
                            break;
                        default:
                            throw new ArgumentException("unknown argument " + args[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: UpdateService.exe [--port 8731] [--app-version MAJOR.MINOR] [--download-url URL] [--firmware-folder DIR]");
                return 2;
            }
            if (downloadUrl == null)
                downloadUrl = string.Format("http://127.0.0.1:{0}/download", port);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("UpdateService listening on http://127.0.0.1:{0}/Service.asmx (application {1}.{2:00}, firmware folder {3})",
                port, appMajor, appMinor, firmwareFolder ?? "none");
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    try
                    {
                        Reply(context, 500, Fault(ex.Message));
                    }
                    catch (Exception)
                    {
                    }
                }
                Console.Out.Flush();
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            if (request.HttpMethod != "POST" || !request.Url.AbsolutePath.Equals("/Service.asmx", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("{0} {1}: not found", request.HttpMethod, request.Url.AbsolutePath);
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }

            XmlDocument document = new XmlDocument();
            document.Load(request.InputStream);
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("s", SoapNamespace);
            XmlElement operation = null;
            XmlNode body = document.SelectSingleNode("/s:Envelope/s:Body", ns);
            if (body != null)
            {
                foreach (XmlNode node in body.ChildNodes)
                {
                    if (node is XmlElement) { operation = (XmlElement)node; break; }
                }
            }
            if (operation == null || operation.NamespaceURI != ServiceNamespace)
                throw new InvalidOperationException("no " + ServiceNamespace + " operation in the SOAP body");

            string response;
            switch (operation.LocalName)
            {
                case "IsApplicationUpgradeAvailable":
                    {
                        int major = ReadInt(operation, "major"), minor = ReadInt(operation, "minor");
                        bool available = Compare(appMajor, appMinor, '\0', major, minor, '\0') > 0;
                        Console.WriteLine("IsApplicationUpgradeAvailable {0} {1}.{2:00} -> {3}", Read(operation, "applicationTitle"), major, minor, available);
                        response = Response("IsApplicationUpgradeAvailable", "IsApplicationUpgradeAvailableResult", available ? "true" : "false");
                        break;
                    }
                case "GetApplicationUpgrade":
                    Console.WriteLine("GetApplicationUpgrade {0} {1}.{2:00} -> {3}.{4:00} {5}", Read(operation, "applicationTitle"),
                        ReadInt(operation, "major"), ReadInt(operation, "minor"), appMajor, appMinor, downloadUrl);
                    response = Response("GetApplicationUpgrade", "GetApplicationUpgradeResult", downloadUrl,
                        "newMajor", appMajor.ToString(CultureInfo.InvariantCulture), "newMinor", appMinor.ToString(CultureInfo.InvariantCulture));
                    break;
                case "IsFirmwareUpgradeAvailable":
                case "GetFirmwareUpgrade":
                    {
                        string serial = Read(operation, "serialNumber");
                        int major = ReadInt(operation, "major"), minor = ReadInt(operation, "minor");
                        char build = ReadChar(operation, "build");
                        int languageMajor = ReadInt(operation, "languageMajor"), languageMinor = ReadInt(operation, "languageMinor");
                        FirmwareFile newest = NewestFirmware();
                        bool available = newest != null
                            && (Compare(newest.Major, newest.Minor, newest.Edition, major, minor, build) > 0
                                || Compare(newest.LanguagesMajor, newest.LanguagesMinor, '\0', languageMajor, languageMinor, '\0') > 0);
                        Console.WriteLine("{0} serial {1} firmware {2}.{3:00}{4} languages {5}.{6:00} -> {7}", operation.LocalName, serial,
                            major, minor, build, languageMajor, languageMinor, available ? newest.ToString() : "none");
                        if (operation.LocalName == "IsFirmwareUpgradeAvailable")
                            response = Response("IsFirmwareUpgradeAvailable", "IsFirmwareUpgradeAvailableResult", available ? "true" : "false");
                        else if (available)
                            response = Response("GetFirmwareUpgrade", "GetFirmwareUpgradeResult", Convert.ToBase64String(File.ReadAllBytes(newest.Path)));
                        else
                            response = Response("GetFirmwareUpgrade");
                        break;
                    }
                default:
                    throw new InvalidOperationException("unknown operation " + operation.LocalName);
            }
            Reply(context, 200, response);
        }

        private static string Read(XmlElement operation, string name)
        {
            foreach (XmlNode node in operation.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == name)
                    return node.InnerText;
            }
            return null;
        }

        private static int ReadInt(XmlElement operation, string name)
        {
            string value = Read(operation, name);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A char is sent as its number by the DataContractSerializer; a single character is taken as it is.</summary>
        private static char ReadChar(XmlElement operation, string name)
        {
            string value = Read(operation, name);
            int number;
            if (string.IsNullOrEmpty(value))
                return '\0';
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return (char)number;
            return value[0];
        }

        private static int Compare(int major, int minor, char edition, int otherMajor, int otherMinor, char otherEdition)
        {
            if (major != otherMajor) return major.CompareTo(otherMajor);
            if (minor != otherMinor) return minor.CompareTo(otherMinor);
            return edition.CompareTo(otherEdition);
        }

        private static FirmwareFile NewestFirmware()
        {
            if (string.IsNullOrEmpty(firmwareFolder) || !Directory.Exists(firmwareFolder))
                return null;
            List<string> paths = new List<string>(Directory.GetFiles(firmwareFolder));
            paths.Sort(StringComparer.Ordinal);
            FirmwareFile newest = null;
            foreach (string path in paths)
            {
                FirmwareFile file = FirmwareFile.Read(path);
                if (file == null)
                    continue;
                if (newest == null)
                    newest = file;
                else
                {
                    int order = Compare(file.Major, file.Minor, file.Edition, newest.Major, newest.Minor, newest.Edition);
                    if (order == 0)
                        order = Compare(file.LanguagesMajor, file.LanguagesMinor, file.LanguagesEdition, newest.LanguagesMajor, newest.LanguagesMinor, newest.LanguagesEdition);
                    if (order > 0)
                        newest = file;
                }
            }
            return newest;
        }

        private static readonly XmlWriterSettings WriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true };

        private static string Response(string operation, params string[] members)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, WriterSettings))
            {
                writer.WriteStartElement("s", "Envelope", SoapNamespace);
                writer.WriteStartElement("s", "Body", SoapNamespace);
                writer.WriteStartElement(operation + "Response", ServiceNamespace);
                for (int i = 0; i < members.Length; i += 2)
                    writer.WriteElementString(members[i], ServiceNamespace, members[i + 1]);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static string Fault(string message)
        {
            StringBuilder text = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(text, WriterSettings))
            {
                writer.WriteStartElement("s", "Envelope", SoapNamespace);
                writer.WriteStartElement("s", "Body", SoapNamespace);
                writer.WriteStartElement("s", "Fault", SoapNamespace);
                writer.WriteElementString("faultcode", "s:Client");
                writer.WriteElementString("faultstring", message);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        private static void Reply(HttpListenerContext context, int status, string xml)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(xml);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The versions of one firmware file (003 Files/Firmware.cs layout).</summary>
        private class FirmwareFile
        {
            public string Path;
            public int Major, Minor, LanguagesMajor, LanguagesMinor;
            public char Edition, LanguagesEdition;

            public static FirmwareFile Read(string path)
            {
                byte[] bytes = File.ReadAllBytes(path);
                FirmwareFile file = new FirmwareFile();
                file.Path = path;
                if (bytes.Length != FirmwareLength
                    || !ReadVersion(bytes, 9, out file.Major, out file.Minor, out file.Edition)
                    || !ReadVersion(bytes, 0x10009, out file.LanguagesMajor, out file.LanguagesMinor, out file.LanguagesEdition))
                    return null;
                return file;
            }

            /// <summary>"V" + major digit + "." + two minor digits + edition character.</summary>
            private static bool ReadVersion(byte[] bytes, int offset, out int major, out int minor, out char edition)
            {
                major = bytes[offset + 1] - '0';
                minor = (bytes[offset + 3] - '0') * 10 + (bytes[offset + 4] - '0');
                edition = (char)bytes[offset + 5];
                return bytes[offset] == 'V' && IsDigit(bytes[offset + 1]) && IsDigit(bytes[offset + 3]) && IsDigit(bytes[offset + 4]);
            }

            private static bool IsDigit(byte b)
            {
                return b >= '0' && b <= '9';
            }

            public override string ToString()
            {
                return string.Format("{0} ({1}.{2:00}{3}, languages {4}.{5:00}{6})", System.IO.Path.GetFileName(Path),
                    Major, Minor, Edition, LanguagesMajor, LanguagesMinor, LanguagesEdition);
            }
        }
    }
}
