namespace Utility
{
    // The account's settings, read from AccountSetting.xml in the settings folder.
    public class AccountSetting
    {
        public string sEmail = "";
        public string sSmtpHost;
        public int nSmtpPort = 25;
        // Left out where the mail server takes no password.
        public string sPassword;
    }
}
