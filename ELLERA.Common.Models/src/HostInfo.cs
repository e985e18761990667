/*
 * What the practice server reports about itself: the practice-management system it fronts, that
 * system's version and the version of the mobile service.
 */
using System;

namespace ELLERA.Common.Models
{
    public class HostInfo
    {
        public SystemEnum CoreApplication { get; set; }
        public Version CoreVersion { get; set; }
        public Version ServiceVersion { get; set; }
    }
}
