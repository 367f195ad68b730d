namespace Nsb.Classes {
    /// <summary>
    /// A person's contact fields, named as stored.
    /// </summary>
    public class FbDataResult {
        public string email;
        public string name;
        public string first_name;
        public string last_name;
        public string mobile_phone;
        public string home_phone;
    }
}
