/*
 * Specializes EclipseCore for Bravo devices, setting its own trEADPrefix and translating
 * two-character type codes into device-type names.
 */
namespace WelteRex.Device
{
	public class Bravo : EclipseCore
	{
		public Bravo()
		{
			this.trEADPrefix = "EADBR_";
		}
		public Bravo(string basePath) : base(basePath)
		{
			this.trEADPrefix = "EADBR_";
		}
		/// <summary>
		/// Matching is exact; null, "00" and any unlisted code such as "73" yield BRAVO_RC_NONE,
		/// while "71" yields BRAVO_RC_11.
		/// </summary>
		public override void GETDEVICETYPE(string typeValue, ref string result)
		{
			if (typeValue != null)
			{
				if (typeValue == "00")
				{
					result = "BRAVO_RC_NONE";
					return;
				}
				if (typeValue == "70")
				{
					result = "BRAVO_RC";
					return;
				}
				if (typeValue == "71")
				{
					result = "BRAVO_RC_11";
					return;
				}
				if (typeValue == "72")
				{
					result = "BRAVO_RC_21";
					return;
				}
				if (typeValue == "74")
				{
					result = "BRAVO_RC_42";
					return;
				}
			}
			result = "BRAVO_RC_NONE";
		}
	}
}
