using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using MIMICShared;

namespace ExcelAddIn.Utils
{
    /// <summary>
    /// Collects machine details for identification, serialized to JSON once per process.
    /// </summary>
    public class MachineInfoUitls
    {
        private MachineInfoUitls()
        {

        }

        private static string MachineInfoDetails = "";

        private static string GetCompanyName()
        {
            return Environment.MachineName;
        }

        private static string GetIPAddress()
        {
            // Takes the first resolved address, which may be IPv6. It throws if none are found,
            // and that is caught by the caller.
            return Dns.GetHostAddresses(Environment.MachineName)[0].ToString();
        }

        private static string GetMacAddress()
        {
            // Uses the first interface that is up; this can be null when none are up.
            return NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
        }

        private static string GetDomain()
        {
            return Environment.UserDomainName;
        }

        private static string GetNetworkUsername()
        {
            return Environment.UserName;
        }

        private static string GetHardDriver()
        {
            ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            foreach (ManagementObject wmi_HD in query.Get())
            {
                if (wmi_HD["SerialNumber"] != null)
                {
                    return wmi_HD["SerialNumber"].ToString().Trim();
                }
            }
            return "";
        }

        private static string GetExcelVersion()
        {
            return Helper.ExcelVersion;
        }

        private static string GetOS()
        {
            var name = (from x in new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem").Get().Cast<ManagementObject>()
                        select x.GetPropertyValue("Caption")).FirstOrDefault();
            return name == null ? "Unknown" : name.ToString();
        }

        /// <summary>
        /// Serialized machine info details in JSON,
        /// computed once and cached
        /// </summary>
        public static string GetMachineInfoDetails()
        {
            // The cache also stores the JSON of an empty object after a failure, so there is no
            // retry later.
            if (!string.IsNullOrWhiteSpace(MachineInfoDetails))
            {
                return MachineInfoDetails;
            }

            var start = DateTime.Now;
            MachineInfoDetails machineInfo = new MachineInfoDetails();
            try
            {
                machineInfo.ComputerName = GetCompanyName();
                machineInfo.Domain = GetDomain();
                machineInfo.HardDriver = GetHardDriver();
                machineInfo.IPAddress = GetIPAddress();
                machineInfo.MacId = GetMacAddress();
                machineInfo.NetworkUsername = GetNetworkUsername();
                machineInfo.OfficeVersion = GetExcelVersion();
                machineInfo.OS = GetOS();
            }
            catch (Exception ex)
            {
                Helper.LogError($"Failed to get machine info details, {ex.Message}");
                // Any one failing lookup throws away all the fields gathered so far.
                machineInfo = new MachineInfoDetails();
            }

            MachineInfoDetails = JsonUtils.Serialize(machineInfo);
            var duration = DateTime.Now - start;
            Helper.LogDebug($"Get Machine Info Details... elapse time {duration.TotalMilliseconds}");
            return MachineInfoDetails;
        }
    }
}
