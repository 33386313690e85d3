/*
 * One entry of the profile list JSON read by the downloader, matched by property name.
 */
namespace SelraVik.Class
{
    public class ProfileNameObj
    {
        public ProfileNameObj() { }

        public string name { get; set; }
        public string owner { get; set; }
        public string type { get; set; }
        public bool isPublic { get; set;}
    }
}
