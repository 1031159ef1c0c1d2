/*
 * Copies two job-permission timings, both in minutes, from the application's generated settings
 * into static properties. The copy happens once, when the class is first touched, and callers may
 * overwrite the values afterwards.
 */
namespace StatusWebWebsite.App_Code
{
    using StatusWebWebsite.Properties;
    public class Settings
    {
        static Settings()
        {
            JobPermissionsTtlInMinutes = Properties.Settings.Default.JobPermissionsTtlInMinutes;
            JobPermissionsExpireIntervalInMinutes = Properties.Settings.Default.JobPermissionsExpireIntervalInMinutes;
        }
        public static uint JobPermissionsTtlInMinutes { get; set; }
        public static uint JobPermissionsExpireIntervalInMinutes { get; set; }
    }

}
