namespace BridaRen
{
    /// <summary>
    /// Patient and visit read from Inbox/imed.xml.
    /// </summary>
    public class Imed
    {
        public int? id;
        public int? idPatient;
        public string firstname;
        public string lastname;
        public string dateOfBirth;
        public int? sex;
        public string dateTimeBegin;
        public string origin;
    }
}
