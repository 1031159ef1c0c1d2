// Stand-in for the maker's licence library and online activation service (SPILicenseLib.SPILicense).
// It holds no licence key, so it accepts no licence file as valid (every product has 0 licensed servers),
// and the activation service always refuses. It lists the machine it runs on as an unlicensed machine,
// keeps the activation or deactivation requests the tool flags, and writes them as the request file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LandaRia;

namespace SPILicenseLib
{
    public class SPILicense : IDisposable
    {
        [Flags]
        public enum Activations_Flags { kTrialLic = 1, kExpired = 2, kNeedActivation = 4, kDeactivate = 8, kWakeupRequired = 16 }

        public class SPI_ActiveMachine
        {
            public string ComputerName { get; set; }
            public bool FromPrimaryLicense { get; set; }
            public bool FromTempLicense { get; set; }
            public bool IsLicensed { get; set; }
            public Activations_Flags Flags { get; set; }
            public int ServerCount { get; set; }
            public int WorkstationCount { get; set; }
            public DateTime Expiration { get; set; } = SPIBase.DBDateZero;
            public long Limit1 { get; set; }
            public long Limit1Current { get; set; }
        }

        public class SPI_LicenseSummary
        {
            public int Servers { get; set; }
            public int TrialServers { get; set; }
            public int UsedServers { get; set; }
            public DateTime Expiration { get; set; } = SPIBase.DBDateZero;
            public SPIBase.LicenseOptions LicOptions { get; set; } = SPIBase.LicenseOptions.kOptMustActivate;
            public bool UpdatePending { get; set; }
            public Dictionary<string, SPI_ActiveMachine> ActiveMachines { get; } = new Dictionary<string, SPI_ActiveMachine>(StringComparer.OrdinalIgnoreCase);
        }

        private readonly SPIBase m_cSPI;
        private readonly Dictionary<SPIBase.ProductIds, SPI_LicenseSummary> m_Summaries = new Dictionary<SPIBase.ProductIds, SPI_LicenseSummary>();

        public SPILicense(SPIBase cSPI) { m_cSPI = cSPI; }

        public SPIBase.ProductIds PrimaryProductId { get; private set; } = SPIBase.ProductIds.zNone;
        public string LicensedOrgName => "";
        public string LicensedGroupName => "";
        public string LicensedOrgId => "";
        public IEnumerable<KeyValuePair<SPIBase.ProductIds, SPI_LicenseSummary>> LicenseSummaries => m_Summaries;
        public IEnumerable<SPIBase.ProductIds> ProductsAllowingActivation => new[] { m_cSPI.SPI_ProductId };

        /// <summary>The summary of a product; a product no licence names has 0 servers and no machines.</summary>
        public SPI_LicenseSummary LicenseSummary(SPIBase.ProductIds ProductId)
        {
            if (!m_Summaries.TryGetValue(ProductId, out SPI_LicenseSummary Summary))
                m_Summaries[ProductId] = Summary = new SPI_LicenseSummary();
            return Summary;
        }

        /// <summary>No licence file is accepted (none can be verified without the key). The machine this runs on is
        /// listed unlicensed, with the requests of the temp licence file still pending.</summary>
        public void LoadLicenses(string LicFile, string TempLicFile, string TrialLicFile, string AuditFile)
        {
            m_Summaries.Clear();
            PrimaryProductId = SPIBase.ProductIds.zNone;
            var Local = new SPI_ActiveMachine { ComputerName = Environment.MachineName, Flags = Activations_Flags.kExpired };
            LicenseSummary(m_cSPI.SPI_ProductId).ActiveMachines[Local.ComputerName] = Local;
            string TempPath = FullPath(TempLicFile);
            if (!File.Exists(TempPath)) return;
            foreach (XElement Machine in XDocument.Load(TempPath).Root.Elements("Machine"))
            {
                if (!Enum.TryParse((string)Machine.Attribute("Product"), out SPIBase.ProductIds Product)
                    || !LicenseSummary(Product).ActiveMachines.TryGetValue((string)Machine.Attribute("Name") ?? "", out SPI_ActiveMachine Found)) continue;
                Found.FromTempLicense = true;
                Found.Flags |= (Activations_Flags)Enum.Parse(typeof(Activations_Flags), (string)Machine.Attribute("Flags"));
                Found.ServerCount = (int)Machine.Attribute("Servers");
                Found.WorkstationCount = (int)Machine.Attribute("Workstations");
            }
        }

        /// <summary>Reads a licence text: it must be XML, and its licence can't be verified, so it grants no servers.</summary>
        public void LoadLicenseString(string LicenseText)
        {
            XDocument.Parse(LicenseText);
            m_Summaries.Clear();
            PrimaryProductId = SPIBase.ProductIds.zNone;
        }

        /// <summary>Puts the loaded licence in use for this process: with no licence there is nothing to put in use.</summary>
        public void UseLicense(bool Use) { }

        /// <summary>Writes the pending requests of changed summaries to the temp licence file and counts the machines
        /// flagged for deactivation. It activates nothing, so none counts as activated. The primary licence file is never
        /// written: nothing is licensed.</summary>
        public void SaveLicenseChangesToFile(string LicFile, string TempLicFile, string AuditFile, ref int NumActivate, ref int NumDeactivate, bool Option1, bool Option2)
        {
            IEnumerable<SPI_ActiveMachine> Machines = m_Summaries.Values.SelectMany(s => s.ActiveMachines.Values).ToList();
            NumActivate = 0;
            NumDeactivate = Machines.Count(m => (m.Flags & Activations_Flags.kDeactivate) != 0);
            if (!m_Summaries.Values.Any(s => s.UpdatePending)) return;
            File.WriteAllText(FullPath(TempLicFile), TempLicenseXML());
            foreach (SPI_LicenseSummary Summary in m_Summaries.Values)
                Summary.UpdatePending = false;
        }

        /// <summary>The request: every machine taken from or flagged in the temp licence, with its flags.</summary>
        public string TempLicenseXML()
        {
            var Root = new XElement("LicenseRequest", new XAttribute("Computer", Environment.MachineName));
            foreach (var Summary in m_Summaries)
                foreach (SPI_ActiveMachine m in Summary.Value.ActiveMachines.Values.Where(m => m.FromTempLicense))
                    Root.Add(new XElement("Machine", new XAttribute("Product", Summary.Key), new XAttribute("Name", m.ComputerName),
                        new XAttribute("Flags", m.Flags), new XAttribute("Servers", m.ServerCount), new XAttribute("Workstations", m.WorkstationCount)));
            return new XDeclaration("1.0", "utf-8", null) + Environment.NewLine + Root;
        }

        /// <summary>The activation service: it refuses every request.</summary>
        public bool ActivateLicenses(string RequestXML, ref string Status)
        {
            XDocument.Parse(RequestXML);
            Status = "The activation service refused the request: this installation holds no licence key.";
            return false;
        }

        private string FullPath(string FileName) =>
            Path.IsPathRooted(FileName) ? FileName : m_cSPI.SharedDataFolderForProductVersion + FileName;

        public void Dispose() { }
    }
}
