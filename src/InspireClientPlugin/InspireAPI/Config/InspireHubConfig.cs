/*
 * Holds the hub connection settings and planner limits as process-wide static state, loaded from
 * and saved to an XML file in a gdGCS folder under the user's Personal folder. The REST and
 * WebSocket clients read the token, endpoint and entity IDs from here on every use, so loading the
 * file or calling a setter affects later requests without rebuilding anything. LoadFromFile
 * overwrites only the values whose elements it finds. SaveToFile writes all nine values back under
 * an InspireClientConfig root. Until one of these runs, the strings are empty and the numbers keep
 * their defaults.
 */
using System;
using System.Xml;

namespace InspireClientPlugin.InspireAPI.Config
{
    internal sealed class InspireHubConfig
    {
        /// <summary>
        /// Empty until a setter or LoadFromFile assigns it; GetUavId concatenates whatever is
        /// stored here.
        /// </summary>
        static string UAV_NAME = "";
        static string UAV_ID = "";
        static string BASE_ENDPOINT = "";
        static string BEARER_TOKEN = "";
        /// <summary>
        /// Has no setter, so only LoadFromFile changes it.
        /// </summary>
        static string WSS_URI = "";

        const string defaultPath = "inspireConfig.xml";

        public static void SetUavName(string value) { UAV_NAME = value; }
        public static void SetUavId(string value) { UAV_ID = value; }
        public static void SetEndpoint(string value) { BASE_ENDPOINT = value; }
        public static void SetToken(string value) { BEARER_TOKEN = value; }

        public static string GetUavName()
        {
            return UAV_NAME;
        }
        /// <summary>
        /// Returns the bare ID, without the NGSI-LD prefix that GetUavId adds.
        /// </summary>
        public static string GetUavId_S3()
        {
            return UAV_ID;
        }
        public static string GetUavId(string context)
        {
            // Builds an entity ID; for example, context "UAVStatus" with UAV_ID "7" gives
            // "urn:ngsi-ld:UAVStatus:7".
            return "urn:ngsi-ld:" + context + ":" + UAV_ID;
        }
        public static string GetEndpoint(string path = "")
        {
            // Plain concatenation with no separator added; the callers pass paths that begin with
            // a slash, such as "/v2/entities/...".
            return BASE_ENDPOINT + path;
        }
        public static string GetToken()
        {
            return BEARER_TOKEN;
        }
        public static string GetWebSocketUri()
        {
            return WSS_URI;
        }
        public static float InspireHomeLatitude { get; set; } = 0;
        public static float InspireHomeLongitude { get; set; } = 0;
        /// <summary>
        /// These defaults apply until a config file supplies InspirePlannerMaxAGL and
        /// InspirePlannerMinAGL; nothing here checks that the maximum exceeds the minimum.
        /// </summary>
        public static double PlannerMaxAGL = 80;
        public static double PlannerMinAGL = 50;
        public static bool LoadFromFile(string filename = "")
        {
            if (string.IsNullOrEmpty(filename))
                filename = defaultPath;
            // Resolves to the Personal folder, then gdGCS, then the file name, which is
            // inspireConfig.xml when none is given; an absolute filename replaces the folder part,
            // as Path.Combine does.
            string fullPath = System.IO.Path.Combine(System.Environment.GetFolderPath(
                                    Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar +
                    "gdGCS" + System.IO.Path.DirectorySeparatorChar, filename);
            // Open the file if it exists
            if (!System.IO.File.Exists(fullPath))
            {
                return false;
            }
            // Returning before XmlReader.Create means an empty file leaves every setting unchanged
            // instead of failing inside the reader.
            if (new System.IO.FileInfo(fullPath).Length == 0)
            {
                return false; // file exists but has 0 length - probably got data lost                    
            }
            {
                // Read the Config values
                using (XmlReader reader = XmlReader.Create(fullPath))
                {
                    try
                    {
                        // Walks every node but acts only on start elements with a recognised name,
                        // so element order and unknown elements do not matter.
                        while (reader.Read())
                        {
                            if (reader.IsStartElement())
                            {
                                switch (reader.Name)
                                {
                                    case "UAV_NAME":
                                        // Each case first advances to the element's content node
                                        // and then takes its text.
                                        reader.Read();
                                        UAV_NAME = reader.Value;
                                        break;
                                    case "UAV_ID":
                                        reader.Read();
                                        UAV_ID = reader.Value;
                                        break;
                                    case "BASE_ENDPOINT":
                                        reader.Read();
                                        BASE_ENDPOINT = reader.Value;
                                        break;
                                    case "BEARER_TOKEN":
                                        reader.Read();
                                        BEARER_TOKEN = reader.Value;
                                        break;
                                    case "WSS_URI":
                                        reader.Read();
                                        WSS_URI = reader.Value;
                                        break;
                                    case "InspireHomeLatitude":
                                        reader.Read();
                                        // Commas become dots before an invariant-culture parse, so
                                        // a value saved as "45,5" under a comma-decimal culture
                                        // reads back as 45.5.
                                        InspireHomeLatitude = Single.Parse(reader.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        break;
                                    case "InspireHomeLongitude":
                                        reader.Read();
                                        InspireHomeLongitude = Single.Parse(reader.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        break;
                                    case "InspirePlannerMaxAGL":
                                        reader.Read();
                                        // The limit is parsed as a float and then widened to
                                        // double.
                                        PlannerMaxAGL = Single.Parse(reader.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        break;
                                    case "InspirePlannerMinAGL":
                                        reader.Read();
                                        PlannerMinAGL = Single.Parse(reader.Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                                        break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Any read or parse failure returns false, but values assigned earlier in
                        // the same pass stay changed.
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool SaveToFile(string filename = "")
        {
            if (string.IsNullOrEmpty(filename))
                filename = defaultPath;
            string fullPath = System.IO.Path.Combine(System.Environment.GetFolderPath(
                                    Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar +
                    "gdGCS" + System.IO.Path.DirectorySeparatorChar, filename);
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // Nothing here catches exceptions, so a missing gdGCS folder or an unwritable file
                // reaches the caller instead of producing false.
                using (XmlWriter writer = XmlWriter.Create(fullPath, settings))
                {
                    writer.WriteStartElement("InspireClientConfig");
                    writer.WriteElementString("UAV_NAME", UAV_NAME);
                    writer.WriteElementString("UAV_ID", UAV_ID);
                    writer.WriteElementString("BASE_ENDPOINT", BASE_ENDPOINT);
                    writer.WriteElementString("BEARER_TOKEN", BEARER_TOKEN);
                    writer.WriteElementString("WSS_URI", WSS_URI);
                    // Numbers are written with the current culture's ToString, and LoadFromFile's
                    // comma-to-dot step reads that form back.
                    writer.WriteElementString("InspireHomeLatitude", InspireHomeLatitude.ToString());
                    writer.WriteElementString("InspireHomeLongitude", InspireHomeLongitude.ToString());
                    writer.WriteElementString("InspirePlannerMaxAGL", PlannerMaxAGL.ToString());
                    writer.WriteElementString("InspirePlannerMinAGL", PlannerMinAGL.ToString());
                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();
                }
            }
            // Reached only when writing succeeded, so true is the only value this method returns.
            return true;
        }
    }
}
