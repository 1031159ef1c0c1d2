/*
 * Defines three permission kinds backed by int, with fixed values: view status is 0, start is 1
 * and stop is 2.
 */
using System.Collections.Concurrent;
using System.Web;

namespace StatusWebWebsite.App_Code
{
    using System.Security.Permissions;
    using System.Security.Principal;
    using Models;
    using SPIFileIOShared;
    using SPIStdEnumLib;
    using LandaRia;

    public enum PermissionTypeEnum : int
    {
        CanViewStatus = 0,
        CanStart = 1,
        CanStop = 2
    };
  
}
