/*
 * Holds status text, reply-to id and optional coordinates.
 */
namespace dive
{
	public class Status
	{
		public string status = "";
		public long in_reply_to_status_id;

		public bool geo_enable;
		public double geo_lat;
		public double geo_long;
	}
}
