/*
 * Checks for announcements that read the DEVICETYPE, P1 and P3 properties of a page as text and
 * set the announcement's checkResult. The two methods are the same except for which P3 values they
 * accept.
 */
namespace RallaTro.Desktop.classes
{
    public class IntegratedAnnouncements
    {
        /// <summary>
        /// Отображает Announcement если выбранно DeviceType: 96 и Wire Group 1
        /// </summary>
        public static void AvaCheckWireGroup1(TTPropertyPage page, TTAnnouncement announcement)
        {
            string deviceType = page.GetPropertyById("DEVICETYPE").GetText();
            string wireGroup = page.GetPropertyById("P1").GetText();
            string wireGroupType = page.GetPropertyById("P3").GetText();

            // True only for device type "96" with P1 "0" and P3 "1" or "2". For example, P3 "3"
            // leaves this false and is the case AvaCheckWireGroup2 accepts instead.
            announcement.checkResult =
                deviceType == "96" &&
                wireGroup == "0" &&
                (wireGroupType == "1" || wireGroupType == "2");
        }

        /// <summary>
        /// Отображает Announcement если выбранно DeviceType: 96 и Wire Group 2
        /// </summary>
        public static void AvaCheckWireGroup2(TTPropertyPage page, TTAnnouncement announcement)
        {
            string deviceType = page.GetPropertyById("DEVICETYPE").GetText();
            string wireGroup = page.GetPropertyById("P1").GetText();
            string wireGroupType = page.GetPropertyById("P3").GetText();

            // Accepts P3 "3" or "4"; the other conditions match AvaCheckWireGroup1.
            announcement.checkResult = 
                deviceType == "96" &&
                wireGroup == "0" && 
                (wireGroupType == "3" || wireGroupType == "4");
        }
    }
}
