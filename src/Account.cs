/*
 * Holds one account's identity, signature and credentials; password encrypts on set and decrypts
 * on get, while password_ passes the stored form through unchanged for Conf to load and save.
 */
namespace dive
{
	public class Account
	{
		public long id;
		public string name;
		public string screen_name;
		public int utc_offset;

		public string _password;

		public string password
		{
			get {
				return Conf.DecryptString(_password, "froth09");
			}
			set {
				_password = Conf.EncryptString(value, "froth09");
			}
		}

		public string password_
		{
			get {
				return _password;
			}
			set {
				_password = value;
			}
		}

		public bool add_signature;
		public string signature;

		public bool oauth;
		public string access_token;
		public string access_token_secret;
	}
}
