/*
 * Gives the settings folder under the user's roaming application data and loads the account
 * settings from XML there. The ID map and the log use the same folder.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Utility
{
    public class M2KUtil
    {
        // Built as ChooseInstall's cleanConf builds it, so that its -r removes what is written here.
        public static string getSettingPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\OutlookSync";
        }

        public static AccountSetting getAccountSetting()
        {
            string path = getSettingPath() + @"\AccountSetting.xml";
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return (AccountSetting)new XmlSerializer(typeof(AccountSetting)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                // A missing file and a malformed one both end up here.
                Log.Write(LogLevel.ERROR, "Read account setting fail: " + e.Message);
                // Callers get defaults rather than null: an empty sEmail, port 25, and no host or
                // password.
                return new AccountSetting();
            }
        }
    }
}
